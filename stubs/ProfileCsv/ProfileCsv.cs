// Part of the stand-in servers (the lidar and the cloud service, which can't be had): reads the
// profiles they serve from a CSV file: a header line, then time,range,direction,speed,vertical,snr
// rows; the rows of one time form one profile, encoded as the lidar sends it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Wind.Data;

namespace ProfileCsv
{
    public static class ProfileFile
    {
        /// <summary>
        /// The profiles of the file in time order, each a WindDataBin with its encoded data block.
        /// </summary>
        public static List<WindDataBin> Load(string path)
        {
            return File.ReadAllLines(path).Skip(1)
                .Where(line => line.Trim().Length > 0)
                .Select(line => line.Split(','))
                .GroupBy(cols => DateTime.Parse(cols[0], CultureInfo.InvariantCulture))
                .OrderBy(g => g.Key)
                .Select(g => new WindDataBin()
                {
                    AcquiredTime = g.Key,
                    NumberOfDoors = g.Count(),
                    Data = Encode(g.Select(cols => cols.Skip(1).Select(c => float.Parse(c, CultureInfo.InvariantCulture)).ToArray()))
                })
                .ToList();
        }

        /// <summary>
        /// Each gate as five little-endian float32: range, direction, speed, vertical, SNR.
        /// </summary>
        public static byte[] Encode(IEnumerable<float[]> gates)
        {
            return gates.SelectMany(values => values.Take(5).SelectMany(BitConverter.GetBytes)).ToArray();
        }
    }
}
