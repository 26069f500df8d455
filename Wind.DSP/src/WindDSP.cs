/*
 * Both methods sort wind samples into equal compass sectors centred on multiples of
 * 360/directionCount and fill the caller's dir array with those centres. Samples slower than 0.2
 * count as calm and are left out of every sector. The frequency rose stores each sector's share of
 * all samples, calm ones included, in gn. The speed rose stores each sector's mean speed in vn.
 * dir and the output array must hold at least directionCount entries.
 */
using System.Linq;
using Wind.Data;
using LidarWare.Tools;

namespace Wind.DSP
{
    public class WindDSP
    {
        /// <summary>
        /// 计算风玫瑰频率图
        /// </summary>
        public static void ComputeWindFrequencyRose(WindRawData[] rawData, int directionCount, double[] dir, double[] gn)
        {
            double[] upDir = new double[directionCount]; //风向区间的上界值
            double[] lowerDir = new double[directionCount]; //风向区间的下界值
            // With 16 sectors, each spans 22.5 degrees and the half angle is 11.25.
            double dDirAngle = 360.00 / directionCount; //每一个风向扇区的角度
            double halfDirAngle = dDirAngle / 2.00; //每一个扇区的半角
            int[] dirFreq = new int[directionCount]; //风向频率
            int calmCount = 0; //静风的频率
            //初始化数组
            Helper.ZeroMe(dirFreq);
            Helper.ZeroMe(gn);
            //求出每一个风扇区的中心角度、上边界、下边界
            for (int i = 0; i < directionCount; i++)
            {
                dir[i] = i * dDirAngle;
                upDir[i] = dir[i] + halfDirAngle;
                // Sector 0 runs from -11.25 to 11.25, so its lower bound is negative and north
                // straddles zero.
                lowerDir[i] = dir[i] - halfDirAngle;
            }
            //统计每一个扇区的风向频率
            for (int i = 0; i < rawData.Length; i++)
            {
                //风速小于0.2，我们认为是静风，下一个
                if (rawData[i].WindSpeed < 0.2)
                {
                    calmCount++;
                    continue;
                }
                double windDir = rawData[i].WindDirection;
                // A direction such as 350 (with 16 sectors) becomes -10 here so that it falls into
                // sector 0 rather than matching nothing.
                if (windDir > 360.00 - halfDirAngle)
                    windDir -= 360.00;
                for (int j = 0; j < directionCount; j++)
                {
                    // A direction exactly on a shared boundary goes to the lower-numbered sector
                    // because the loop stops at the first match. A direction outside every range
                    // is dropped without being counted.
                    if (windDir >= lowerDir[j] && windDir <= upDir[j])
                    {
                        dirFreq[j]++;
                        break;
                    }
                }
            }
            //计算风向频率的总数
            int totalCount = calmCount + dirFreq.Sum();
            //计算每一个扇区的风向频率
            for (int i = 0; i < directionCount; i++)
            {
                // Sectors with no hits keep their prior value, and the check also avoids dividing
                // zero by a zero total.
                if (dirFreq[i] != 0)
                    gn[i] = (double)dirFreq[i] / (double)totalCount;
            }

        }
        

        /// <summary>
        /// 计算风玫瑰速度图
        /// </summary>
        public static void ComputeWindSpeedRose(WindRawData[] rawData, int directionCount, double[] dir, double[] vn)
        {
            double[] upDir = new double[directionCount]; //风向区间的上界值
            double[] lowerDir = new double[directionCount]; //风向区间的下界值
            double dDirAngle = 360.00 / directionCount; //每一个风向扇区的角度
            double halfDirAngle = dDirAngle / 2.00; //每一个扇区的半角
            int[] dirFreq = new int[directionCount]; //每一个扇区的风向频率
            int calmCount = 0; //静风的频率
            //初始化数组
            Helper.ZeroMe(dirFreq);
            Helper.ZeroMe(vn);
            //求出每一个风扇区的中心角度、上边界、下边界
            for (int i = 0; i < directionCount; i++)
            {
                dir[i] = i * dDirAngle;
                upDir[i] = dir[i] + halfDirAngle;
                lowerDir[i] = dir[i] - halfDirAngle;
            }
            //统计每一个扇区的风向频率
            for (int i = 0; i < rawData.Length; i++)
            {
                //风速小于0.2，我们认为是静风，下一个
                if (rawData[i].WindSpeed < 0.2)
                {
                    calmCount++;
                    continue;
                }
                double windDir = rawData[i].WindDirection;
                if (windDir > 360.00 - halfDirAngle)
                    windDir -= 360.00;
                for (int j = 0; j < directionCount; j++)
                {
                    if (windDir >= lowerDir[j] && windDir <= upDir[j])
                    {
                        dirFreq[j]++;
                        // vn holds the running speed sum until the loop below turns it into a
                        // mean.
                        vn[j] += rawData[i].WindSpeed;
                        break;
                    }
                }
            }
            //计算每一个扇区的平均风速  
            for (int i = 0; i < directionCount; i++)
            {
                // Skipping empty sectors avoids dividing by zero and leaves those entries as they
                // were.
                if (dirFreq[i] != 0)
                    vn[i] = vn[i] / dirFreq[i];
            }
        }

    }
}
