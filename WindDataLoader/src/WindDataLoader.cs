/*
 * Replays the in-memory wind bins of a project one record at a time, in order of acquisition time.
 * BeginLoadWindData builds a deferred LINQ query over the project's WindDatas and raises
 * LoadWindDataBegin. Each GetNextWindData call advances that query and converts the next bin into
 * a WindData. When no bins remain, the method returns null and raises LoadWindDataEnd.
 * BeginLoadWindData must run before GetNextWindData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Linq;
using Wind.Data;
using System.Data.SqlServerCe;

namespace WindDataLoader
{
    /// <summary>
    /// 负责加载原始风场数据加载器
    /// </summary>
    public class WindDataLoader : IDisposable
    {
        #region Fields

        /// <summary>
        /// The project whose WindDatas list is replayed. It may be null, in which case no query is
        /// built.
        /// </summary>
        private WindAnalystProject _prj;
        private WindCache.DataFile.WindCacheDataFile _ctxRaw;
        /// <summary>
        /// Null until BeginLoadWindData runs, and replaced by a fresh enumerator on each call,
        /// which restarts the replay from the earliest bin.
        /// </summary>
        private IEnumerator<WindData> _queryWind;

        #endregion

        #region Properties

        /// <summary>
        /// 风场项目
        /// </summary>
        public WindAnalystProject Project
        {
            get
            {
                return this._prj;
            }
        }

        #endregion

        #region Ctros

        /// <summary>
        /// 默认构造方法
        /// </summary>
        private WindDataLoader()
        {           
        }

        /// <summary>
        /// 构造一个WindDataLoader
        /// </summary>
        /// <param name="prj">包含风场原始数据的项目</param>
        public WindDataLoader(WindAnalystProject prj)
        {
            this._prj = prj;            
        }

        #endregion

        #region Events

        /// <summary>
        /// 原始数据加载开始事件
        /// </summary>
        public EventHandler LoadWindDataBegin;

        /// <summary>
        /// 原始数据加载结束事件
        /// </summary>
        public EventHandler LoadWindDataEnd;

        #endregion

        #region Membors

        /// <summary>
        /// 开始加载原始数据
        /// </summary>
        public void BeginLoadWindData()
        {            
            if (_prj != null)
            {
                // The query is deferred: the sort runs on the first MoveNext, and each bin's
                // payload is converted only when that bin is fetched. Bins added to the list
                // before the first fetch are therefore included.
                _queryWind = (from r in _prj.WindDatas orderby r.AcquiredTime
                              select new WindData()
                              {
                                  AcquiredTime = r.AcquiredTime,
                                  Datas = r.Data.ToWindRawDataArray(),
                                  Location = r.Location
                              }).GetEnumerator();
            }

            // Raised even when no query was built because the project is null.
            if (LoadWindDataBegin != null)
                LoadWindDataBegin(this, new EventArgs());
        }

        /// <summary>
        /// 获取下一条加载的数据
        /// </summary>
        /// <returns>下一条数据</returns>
        public WindData GetNextWindData()
        {
            WindData retVal = null;
            
            // If BeginLoadWindData has not run, or the project was null, _queryWind is null and
            // this call throws.
            if (_queryWind.MoveNext())
            {
                retVal = _queryWind.Current;
            }
            else
            {
                // Once the records are exhausted, MoveNext keeps returning false, so every further
                // call raises LoadWindDataEnd again and returns null.
                if (LoadWindDataEnd != null)
                    LoadWindDataEnd(this, new EventArgs());
            }

            return retVal; 
        }

        #endregion

        #region IDiposable Members

        /// <summary>
        /// 关闭并释放对象
        /// </summary>
        public void Dispose()
        {
            // Disposes _ctxRaw only if it is set and then clears it, so repeated calls have no
            // further effect.
            if (_ctxRaw != null)
            {
                _ctxRaw.Dispose();
                _ctxRaw = null;
            }
        }

        #endregion
    }
}
