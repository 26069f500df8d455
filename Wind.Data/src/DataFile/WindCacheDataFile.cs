/*
 * LINQ to SQL context over a .wdf cache file opened through any IDbConnection; MainWindow passes a
 * SQL Server Compact connection. It exposes one table of encoded profiles and one table of
 * per-averaging summary rows.
 */
using System;
using System.Data;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace WindCache.DataFile
{
    /// <summary>
    /// 风数据缓存文件(.wdf)的数据上下文
    /// </summary>
    public class WindCacheDataFile : DataContext
    {
        public WindCacheDataFile(IDbConnection connection) :
            base(connection)
        {
        }

        public Table<Wind_Data> Wind_Data
        {
            get { return this.GetTable<Wind_Data>(); }
        }

        public Table<Basic_Info> Basic_Info
        {
            get { return this.GetTable<Basic_Info>(); }
        }
    }

    /// <summary>
    /// 一条风廓线，Data为编码的数据块
    /// </summary>
    [Table(Name = "Wind_Data")]
    public class Wind_Data
    {
        /// <summary>
        /// Acquisition time is the key, so the file can hold only one profile for each timestamp.
        /// </summary>
        [Column(IsPrimaryKey = true)]
        public DateTime Acq_time { get; set; }

        /// <summary>
        /// MainWindow copies this value into WindDataBin.NumberOfDoors.
        /// </summary>
        [Column]
        public int Door_length { get; set; }

        /// <summary>
        /// Leaving the blob out of update conflict checks avoids comparing large byte arrays when a
        /// row is changed.
        /// </summary>
        [Column(DbType = "Image", UpdateCheck = UpdateCheck.Never)]
        public byte[] Data { get; set; }

        [Column]
        public float Heading { get; set; }

        [Column]
        public float Pitch { get; set; }

        [Column]
        public float Latitude { get; set; }

        [Column]
        public float Longitude { get; set; }

        [Column]
        public float Altitude { get; set; }
    }

    /// <summary>
    /// 数据的基本信息，Average_type为-1表示原始数据
    /// </summary>
    [Table(Name = "Basic_Info")]
    public class Basic_Info
    {
        /// <summary>
        /// Keyed by averaging type, so there is at most one summary row for each type, including -1
        /// for raw data.
        /// </summary>
        [Column(IsPrimaryKey = true)]
        public int Average_type { get; set; }

        [Column]
        public int Data_count { get; set; }

        [Column]
        public DateTime Start_time { get; set; }

        [Column]
        public DateTime End_time { get; set; }
    }
}
