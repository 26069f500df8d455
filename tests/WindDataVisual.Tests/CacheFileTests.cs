/*
 * Writes wind profiles into a .wdf cache file and reads them back in two ways. The first test goes
 * straight through WindCacheDataFile over a SqlCeConnection. The second saves through a
 * WindAnalystProject session and reads through a WindDataLoader. Each test makes its own file in
 * the temp folder under a fresh GUID name and deletes it at the end. Profiles go in newest first,
 * so read-backs in time order show that sorting happened, and the speed written into each profile
 * identifies it.
 */
using System;
using System.Data.SqlServerCe;
using System.IO;
using System.Linq;
using System.Transactions;
using ProfileCsv;
using Wind.Data;
using WindCache.DataFile;
using WindDataLoader;
using Xunit;
using Loader = WindDataLoader.WindDataLoader;

namespace WindDataVisual.Tests
{
    public class CacheFileTests
    {
        static readonly DateTime T0 = new DateTime(2026, 12, 1, 12, 0, 0);

        /// <summary>
        /// xUnit builds a new instance for every test, so the ambient transaction is cleared before
        /// each one.
        /// </summary>
        public CacheFileTests()
        {
            // Mono's net.tcp binding opens a TransactionScope that it never disposes, so a thread that
            // ran a WCF test keeps an ambient transaction, which LINQ to SQL would enlist the file in.
            Transaction.Current = null;
        }

        static WindDataBin Profile(DateTime time, float speed)
        {
            // Both gates carry the given speed, at ranges 60 and 90. NumberOfDoors is 2 to match
            // the two encoded rows, whose columns are range, direction, speed, vertical flow and
            // SNR.
            return new WindDataBin
            {
                AcquiredTime = time,
                NumberOfDoors = 2,
                Data = ProfileFile.Encode(new[] { new float[] { 60, 90, speed, 0.5f, 8 }, new float[] { 90, 100, speed, -0.5f, 7 } })
            };
        }

        static string TempFile()
        {
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".wdf");
        }

        [Fact]
        public void WdfFileIsWrittenAndReadBackByTime()
        {
            string path = TempFile();
            // The two size keys only ride along in the connection string; the connection takes
            // just Data Source from it.
            var builder = new SqlCeConnectionStringBuilder { TempFileMaxSize = 1024, MaxDatabaseSize = 1024, DataSource = path };
            using (var conn = new SqlCeConnection(builder.ConnectionString))
            using (var file = new WindCacheDataFile(conn))
            {
                file.CreateDatabase();
                // i runs 3, 2, 1, 0, so the row at minute i holds speed i and rows are written
                // newest first.
                for (int i = 3; i >= 0; i--)
                {
                    file.Wind_Data.InsertOnSubmit(new Wind_Data { Acq_time = T0.AddMinutes(i), Data = Profile(T0, i).Data, Heading = 1.5f });
                    file.SubmitChanges();
                }
                file.Basic_Info.InsertOnSubmit(new Basic_Info { Average_type = -1, Data_count = 4, Start_time = T0, End_time = T0.AddMinutes(3) });
                file.SubmitChanges();
            }
            // A second connection reopens the file, so the reads come from disk and not from the
            // first context.
            using (var conn = new SqlCeConnection(builder.ConnectionString))
            using (var file = new WindCacheDataFile(conn))
            {
                DateTime dtFrom = T0, dtTo = T0.AddMinutes(2);
                // The range is open at T0 and closed at T0 plus 2 minutes. Minute 0 is left out
                // and minutes 1 and 2 come back in ascending order.
                var rows = (from w in file.Wind_Data where w.Acq_time > dtFrom && w.Acq_time <= dtTo orderby w.Acq_time select w).ToList();
                Assert.Equal(new[] { T0.AddMinutes(1), T0.AddMinutes(2) }, rows.Select(r => r.Acq_time));
                // rows[1] is minute 2, written with speed 2.
                Assert.Equal(2f, rows[1].Data.ToWindRawDataArray()[0].WindSpeed);
                Assert.Equal(1.5f, rows[0].Heading);
                Assert.Equal(4, file.Basic_Info.Single(b => b.Average_type == -1).Data_count);
            }
            File.Delete(path);
        }

        [Fact]
        public void AnalysisProjectSavesRawDataAndLoaderReadsItInTimeOrder()
        {
            string root = Path.GetTempPath(), name = Guid.NewGuid().ToString("N") + ".wdf";
            var prj = new WindAnalystProject { DataRoot = root, RawDataFileName = name };
            var events = new System.Collections.Generic.List<string>();
            prj.DownloadingDataBegin += (s, e) => events.Add("begin");
            prj.DownloadingDataEnd += (s, e) => events.Add("end");
            prj.RawDataLoaded += (s, e) => prj.WindDatas.Add(e.Data);

            prj.BeginSaveRawData();
            prj.SaveRawData(Profile(T0.AddMinutes(1), 3));
            prj.SaveRawData(Profile(T0, 2));
            prj.SaveBasicInfo(T0, T0.AddMinutes(1), 2);
            prj.EndSaveRawData();

            Assert.Equal(new[] { "begin", "end" }, events);
            // Begin and end times follow save order, not time order: the first profile saved is T0
            // plus 1 minute, and the last is T0.
            Assert.Equal(T0.AddMinutes(1), prj.DataBeginTime);
            Assert.Equal(T0, prj.DataEndTime);
            var builder = new SqlCeConnectionStringBuilder { DataSource = Path.Combine(root, name) };
            using (var conn = new SqlCeConnection(builder.ConnectionString))
            using (var file = new WindCacheDataFile(conn))
            {
                Assert.Equal(2, file.Wind_Data.Count());
                Assert.Equal(2, file.Basic_Info.Single().Data_count);
            }

            var loader = new Loader(prj);
            bool ended = false;
            loader.LoadWindDataEnd += (s, e) => ended = true;
            loader.BeginLoadWindData();
            // The loader gives T0 first although it was saved second, then null after the last
            // profile, by which point LoadWindDataEnd has fired.
            var first = loader.GetNextWindData();
            Assert.Equal(T0, first.AcquiredTime);
            Assert.Equal(2f, first.Datas[1].WindSpeed);
            Assert.Equal(T0.AddMinutes(1), loader.GetNextWindData().AcquiredTime);
            Assert.Null(loader.GetNextWindData());
            Assert.True(ended);
            File.Delete(Path.Combine(root, name));
        }
    }
}
