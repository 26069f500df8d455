/*
 * Displays the wind data of a project as a time–height plot, a vertical profile pane and two
 * wind-rose charts per height interval, with map settings alongside. Setting Project replaces the
 * data loader, and ForceReloadData then reads the height intervals from a settings file and runs
 * the load on a worker thread behind a loading mask. The load streams every record into the plot
 * builder for the selected data type and keeps two caches: whole records for cursor lookups, and a
 * flat list of gates for the roses. Cursor events from the builder switch the profile pane between
 * a line, a marker chart and a vertical-flow chart.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using LidarWare.Tools;
using WindDataLoader;
using AVORS.DataVisualBuilder;
using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.Charts;
using Microsoft.Research.DynamicDataDisplay.Charts.Axes;
using Microsoft.Research.DynamicDataDisplay.DataSources;
using Wind.Data;
using Wind.DSP;
using LidarWare.Controls.WPF;
using WindCache.DataFile;
using System.ComponentModel;
using System.Threading;

namespace WindUI.Common
{
    public partial class WindDataView : UserControl
    {
        /// <summary>
        /// Plot-axis value of the time under the cursor, produced by Helper.ToPlotValue; the speed
        /// cursor's label is bound to it in the constructor.
        /// </summary>
        public static readonly DependencyProperty SelectedDateTimeProperty =
          DependencyProperty.Register("SelectedDateTime", typeof(double),
          typeof(WindDataView), new UIPropertyMetadata(0.0));

        /// <summary>
        /// 当前时间
        /// </summary>
        public double SelectedDateTime
        {
            get { return (double)GetValue(SelectedDateTimeProperty); }
            set { SetValue(SelectedDateTimeProperty, value); }
        }

        /// <summary>
        /// Location of the last record read by LoadWindData, or null when that load found no
        /// records.
        /// </summary>
        public static readonly DependencyProperty SelectedLocationProperty =
            DependencyProperty.Register("SelectedLocation", typeof(GeoLocation),
            typeof(WindDataView), new UIPropertyMetadata(null));

        /// <summary>
        /// 当前位置
        /// </summary>
        public GeoLocation SelectedLocation
        {
            get { return (GeoLocation)GetValue(SelectedLocationProperty); }
            set { SetValue(SelectedLocationProperty, value); }
        }

        /// <summary>
        /// Turning this on adds the shared height restriction to both plotters, and turning it off
        /// removes it.
        /// </summary>
        public static readonly DependencyProperty EnableRangeLimitProperty =
            DependencyProperty.Register("EnableRangeLimit", typeof(bool), typeof(WindDataView),
            new FrameworkPropertyMetadata(false, new PropertyChangedCallback(
                OnEnableRangeLimitationPropertyChanged)));

        public bool EnableRangeLimit
        {
            get { return (bool)GetValue(EnableRangeLimitProperty); }
            set { SetValue(EnableRangeLimitProperty, value); }
        }

        /// <summary>
        /// Upper height limit for the restriction, default 1500; zero or negative values are
        /// replaced by a 0–1 range.
        /// </summary>
        public static readonly DependencyProperty RangeLimitationProperty =
            DependencyProperty.Register("RangeLimitation", typeof(double), typeof(WindDataView),
            new FrameworkPropertyMetadata((Double)(1500), new PropertyChangedCallback(OnRangeLimitationPropertyChanged)));

        public double RangeLimitation
        {
            get { return (double)GetValue(RangeLimitationProperty); }
            set { SetValue(RangeLimitationProperty, value); }
        }

        /// <summary>
        /// Set to true when the map source is Mars and to false for Bing or ArcGISOnline; its
        /// default is true.
        /// </summary>
        public static readonly DependencyProperty UseMarsProjectionProperty =
           DependencyProperty.Register("UseMarsProjection", typeof(bool), typeof(WindDataView),
           new PropertyMetadata(true));

        public bool UseMarsProjection
        {
            get { return (bool)GetValue(UseMarsProjectionProperty); }
            set { SetValue(UseMarsProjectionProperty, value); }
        }

        /// <summary>
        /// Builds the time–height graphs in the main plotter, heatmap, symbol chart and speed
        /// cursor, and raises the cursor and heatmap events handled below.
        /// </summary>
        private AVORS.DataVisualBuilder.DataVisualBuilder _windVisualBuilder;

        /// <summary>
        /// WindAnalyst 项目
        /// </summary>
        public WindAnalystProject Project
        {
            get
            {
                return _project;
            }
            set
            {
                // Only a change of reference replaces the loader, so assigning the same project
                // again keeps the current one.
                if (value != _project)
                {
                    var old = _project;
                    _project = value;
                    OnProjectChanged(old, _project);
                }
            }
        }

        private WindAnalystProject _project = null;
        /// <summary>
        /// Reads records for the current project; it is null while no project is set, and
        /// LoadWindData dereferences it without a check.
        /// </summary>
        private WindDataLoader.WindDataLoader _dataLoader = null;

        /// <summary>
        /// 图像区域限定
        /// </summary>
        private FixedVerticalRangeRestriction _plotRangeRestriction = null;
      
        /// <summary>
        /// Profile line in the profile plotter, fed by the main plot's vertical cursor or
        /// selection.
        /// </summary>
        private LineGraphEx _windProfileLine = null;

        /// <summary>
        /// 垂直方向气流数据集
        /// </summary>
        private ObservableCollection<PointWindData> _dsVerticalAirFlow = null;

        /// <summary>
        /// 风雷达数据集
        /// </summary>
        private List<WindData> _windRawDatas;

        /// <summary>
        /// 简易风数据 用于计算玫瑰图
        /// </summary>
        private List<WindRawData> _windSimpleDatas;

        /// <summary>
        /// 风廓线线数据
        /// </summary>
        ObservableCollection<WindRawData> _windProfileDataSource;

        /// <summary>
        /// 高度限制范围
        /// </summary>
        ObservableCollection<HeightRangeDisplayModel> _ranges;

        /// <summary>
        /// 风玫瑰 高度区间内风向频率图
        /// </summary>
        List<LidarWare.Controls.WPF.PolygonChart> _windFreqCharts;

        /// <summary>
        /// 风玫瑰 高度区间内风速频率图
        /// </summary>
        List<LidarWare.Controls.WPF.PolygonChart> _windSpeedCharts;

        /// <summary>
        /// 方向
        /// </summary>
        LidarWare.Controls.WPF.RadarPlotterPart[] _roseDirs;

        /// <summary>
        /// Type drawn by the next load; it starts as wind speed, which matches the palette range
        /// set in the constructor.
        /// </summary>
        int _selectedDataType = DataVisualBuilder.FlagSpeed;

        /// <summary>
        /// Set while a load is queued or running, so data-type changes and reloads do not start a
        /// second one.
        /// </summary>
        bool isLoading = false;

        LidarWare.Tools.MapStyle[] _avaliableMapStyles = new LidarWare.Tools.MapStyle[]
        {
            LidarWare.Tools.MapStyle.Aerial,
            LidarWare.Tools.MapStyle.AerialLabels,
            LidarWare.Tools.MapStyle.Road,    
        };

        LidarWare.Tools.MapSource[] _avaliableMapSources = new LidarWare.Tools.MapSource[]
        {
            LidarWare.Tools.MapSource.Bing,
            LidarWare.Tools.MapSource.Mars,
            LidarWare.Tools.MapSource.ArcGISOnline 
        };

        #region 构造

        public WindDataView()
        {
            // The collections are created before any handler can fire, and each one is assigned
            // both to its field and to the ItemsSource of its control.
            InitializeComponent();

            _windRawDatas = new List<WindData>();
            _windSimpleDatas = new List<WindRawData>();
            _windFreqCharts = new List<LidarWare.Controls.WPF.PolygonChart>();
            _windSpeedCharts = new List<LidarWare.Controls.WPF.PolygonChart>();
            _lbxRanges.ItemsSource = _ranges = new ObservableCollection<HeightRangeDisplayModel>();
            _windMarkerChart.ItemsSource = _windProfileDataSource = new ObservableCollection<WindRawData>();
            _verticalWindHis.ItemsSource = _dsVerticalAirFlow = new ObservableCollection<PointWindData>();

            // 两个绘图区共用的高度限定，范围取自 RangeLimitation
            _plotRangeRestriction = new FixedVerticalRangeRestriction();
            // Runs after the restriction exists and copies the default RangeLimitation of 1500
            // into it, giving 0–1500.
            OnRangeLimitationChanged();

            _windProfileLine = new LineGraphEx { Description = new PenDescription() };
            _windProfilePlotter.Children.Add(_windProfileLine);
            // Both height axes share one formatter, so their tick labels look the same, for
            // example "250m" or "1.5km".
            _windPlotter.VerticalAxis.LabelProvider.CustomFormatter = _windProfilePlotter.VerticalAxis.LabelProvider.CustomFormatter = GetTickLableString;
            _windSpeedCursor.SetBinding(DateTimeVerticalCursorLable.ValueProperty, new System.Windows.Data.Binding("SelectedDateTime") { Source = this });

            // 玫瑰图的16个方向，从北起顺时针
            _roseDirs = new[] { "北", "北东北", "东北", "东东北", "东", "东东南", "东南", "南东南", "南", "南西南", "西南", "西西南", "西", "西西北", "西北", "北西北" }
                .Select(d => new LidarWare.Controls.WPF.RadarPlotterPart { Title = d }).ToArray();
            // Both rose plotters share this array of sixteen parts, and its length sets the number
            // of sectors the rose calculations use.
            _windRosePlotter.Parts = _windSpeedPlotter.Parts = _roseDirs;

            // The handlers must be attached before the first MakeGrahp call so that any events it
            // raises are received.
            _windVisualBuilder = new DataVisualBuilder(_windPlotter, _windSpeedHeatmap, _windSymbolChart, _windSpeedCursor);
            _windVisualBuilder.PlotVerticalCursorChanged += OnPlotVerticalCursorChangedDelegate;
            _windVisualBuilder.VerticalWindSpeedCursorChanged += OnVerticalWindSpeedVerticalCursorChangedDelegate;
            _windVisualBuilder.WindBarbVerticalCursorChanged += OnWindBarbVerticalCursorChangedDelegate;
            _windVisualBuilder.PlotVerticalSelectionChanged += OnPlotVerticalSelectionChangedDelegate;
            _windVisualBuilder.HeatmapSelected += OnPlotHeatmapSelected;
            _windVisualBuilder.HeatmapRemoving += OnPlotHeatmapRemoving;

            // 起始数据类型（风速）的色标与图形，同 dts_SelectedDataTypeChanged
            _windPalette.Palette.Range = new Microsoft.Research.DynamicDataDisplay.Charts.Range<double>(0, 10);
            MakeGrahp(_windVisualBuilder, _selectedDataType);
        }

        #endregion

        /// <summary>
        /// Only the style of the map tile layer changes; the source stays as it is.
        /// </summary>
        private void _mapStyle_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ((MapTileLayer)map.Layers["mapLayer"]).MapStyle = (MapStyle)_mapStyle.SelectedItem;
        }

        private void _mapSource_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ((MapTileLayer)map.Layers["mapLayer"]).MapSource = (MapSource)_mapSource.SelectedItem;
            // Mars tiles need the Mars projection, while the other two sources turn it off; any
            // other source leaves the flag unchanged.
            switch ((MapSource)_mapSource.SelectedValue)
            {
                case MapSource.Mars:
                    UseMarsProjection = true;
                    break;
                case MapSource.Bing:
                case MapSource.ArcGISOnline:
                    UseMarsProjection = false;
                    break;
            }
        }

        [Category("Map")]
        public MapStyle[] MapStyles
        {
            get { return _avaliableMapStyles; }
        }

        [Category("Map")]
        public MapSource[] MapSources
        {
            get { return _avaliableMapSources; }
        }

        /// <summary>
        /// Static callback for the dependency property that forwards to the instance method.
        /// </summary>
        private static void OnEnableRangeLimitationPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            (sender as WindDataView).OnEnableRangeLimitationChanged();
        }

        /// <summary>
        /// Both plotters get the same restriction instance, so a later change to RangeLimitation
        /// reaches them without adding it again.
        /// </summary>
        private void OnEnableRangeLimitationChanged()
        {
            if (EnableRangeLimit)
            {
                _windPlotter.Restrictions.Add(_plotRangeRestriction);
                _windProfilePlotter.Restrictions.Add(_plotRangeRestriction);
            }
            else
            {
                _windPlotter.Restrictions.Remove(_plotRangeRestriction);
                _windProfilePlotter.Restrictions.Remove(_plotRangeRestriction);
            }
        }

        private static void OnRangeLimitationPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            (sender as WindDataView).OnRangeLimitationChanged();
        }

        /// <summary>
        /// Only the Range of the existing restriction object is replaced. For example, a limit of
        /// 2000 gives 0–2000, and a limit of -5 gives 0–1.
        /// </summary>
        private void OnRangeLimitationChanged()
        {
            if (RangeLimitation <= 0)
                _plotRangeRestriction.Range = new Microsoft.Research.DynamicDataDisplay.Charts.Range<double>(0, 1);
            else
                _plotRangeRestriction.Range = new Microsoft.Research.DynamicDataDisplay.Charts.Range<double>(0, RangeLimitation);
        }

        /// <summary>
        /// The old loader is disposed before the new one is created, and no data is loaded here; a
        /// caller has to run ForceReloadData afterward.
        /// </summary>
        private void OnProjectChanged(WindAnalystProject oldValue, WindAnalystProject newValue)
        {
            if (_dataLoader != null)
            {
                _dataLoader.Dispose();
                _dataLoader = null;
            }

            if (newValue != null)
            {
                _dataLoader = new WindDataLoader.WindDataLoader(newValue);
            }
        }

        /// <summary>
        /// 数据类型改变
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dts_SelectedDataTypeChanged(object sender, SelectedDataTypeChangedEventArgs e)
        {
            // Moves the cursor to the plot value of DateTime.MinValue before the graph is rebuilt.
            SelectedDateTime = Helper.ToPlotValue(DateTime.MinValue);
            _selectedDataType = _dataTypeSelector.SelectedDataType;
            // Sets the colour scale for the new type: speed and power spectrum use 0–10, direction
            // uses 0–360 degrees and vertical flow uses -5 to 5. Other types keep the previous
            // range.
            switch (_selectedDataType)
            {
                case DataVisualBuilder.PowerSpectrum:
                case DataVisualBuilder.FlagSpeed:
                    _windPalette.Palette.Range = new Microsoft.Research.DynamicDataDisplay.Charts.Range<double>(0, 10);
                    break;
                case DataVisualBuilder.FlagDirection:
                    _windPalette.Palette.Range = new Microsoft.Research.DynamicDataDisplay.Charts.Range<double>(0, 360);
                    break;
                case DataVisualBuilder.FlagVertical:
                    _windPalette.Palette.Range = new Microsoft.Research.DynamicDataDisplay.Charts.Range<double>(-5, 5);
                    break;
            }

            // The graph is built from e.DataType, while the next load reads _selectedDataType from
            // the selector.
            this.MakeGrahp(_windVisualBuilder, e.DataType);

            // Reloads data and roses only when a project is set and no load is pending;
            // LoadWindRose runs right away, using the simple data that is still cached.
            if (Project != null && !isLoading)
            {
                LoadWindData();
                LoadWindRose();
            }
        }

        /// <summary>
        /// Clears the builder's data and then runs the begin, make and end calls in that order to
        /// set up the graph for one data type.
        /// </summary>
        private void MakeGrahp(DataVisualBuilder dvb, int dataType)
        {
            dvb.ClearData();
            dvb.BegeinMakeGraph();
            dvb.MakeGraph(dataType);
            dvb.EndMakeGraph();
        }

        #region Plot垂直方向上的光标变化处理

        /// <summary>
        /// Shows only the profile line and fills it with the cursor's profile points.
        /// </summary>
        private void OnPlotVerticalCursorChangedDelegate(List<Point> datas)
        {
            _windMarkerChart.Visibility = System.Windows.Visibility.Hidden;
            _windProfileLine.Visibility = System.Windows.Visibility.Visible;
            _verticalWindHis.Visibility = System.Windows.Visibility.Hidden;


            _windProfileLine.DataSource = datas.AsDataSource();
        }

        #endregion

        #region Vertical卦点图垂直方向光标变化处理
        /// <summary>
        /// Shows only the vertical-flow chart and fills it with the gates of the record whose
        /// acquisition time matches the end of the averaging window at the cursor.
        /// </summary>
        private void OnVerticalWindSpeedVerticalCursorChangedDelegate(List<Point> datas)
        {
            _windProfileLine.Visibility = System.Windows.Visibility.Hidden;
            _windMarkerChart.Visibility = System.Windows.Visibility.Hidden;
            _verticalWindHis.Visibility = System.Windows.Visibility.Visible;

            _dsVerticalAirFlow.Clear();

            DateTime dt3 = Convert.ToDateTime("2021-5-17 1:15:00");
            if(dt3.DayOfYear > 1)
            {
                // The generator uses the project's averaging type and starts at the cursor time;
                // Project must be non-null here.
                AvgTimeGennerator agg = new AvgTimeGennerator();

                agg.AvgType = Project.AverageType;              
                agg.StartTime = this._windSpeedCursor.DateTimeValue;
                // Formatting to whole seconds and parsing back drops fractions of a second, so the
                // time can match AcquiredTime exactly.
                DateTime windowEnd = Convert.ToDateTime(agg.Current.ToString("yyyy-MM-dd HH:mm:ss"));
                // SingleOrDefault gives null when no record matches, and that leaves the chart
                // empty; it throws when more than one record has that time.
                WindData winddate = this._windRawDatas.Where(i => i.AcquiredTime == windowEnd).SingleOrDefault();
                if (winddate != null)
                {
                    // Each gate becomes one point that carries the record's time, with Range used
                    // as the height.
                    PointWindData[] winddatasets = winddate.Datas.Select(wd => new PointWindData
                    {
                        AcquiredAt = winddate.AcquiredTime,
                        Height = wd.Range,
                        WindDirection = wd.WindDirection,
                        WindSpeed = wd.WindSpeed,
                        VerticalWindSpeed = wd.VerticalAirFlow
                    }).ToArray();

                    foreach (var wd in winddatasets)
                        _dsVerticalAirFlow.Add(wd);
                }
            }
        }

        /// <summary>
        /// Maps the project's averaging type to its length in minutes, e.g. Minute30 gives 30.
        /// Realtime has no period and gives 0.
        /// </summary>
        private int GetAvgMinutes()
        {
            if (Project.AverageType == AverageType.Minute5)
                return 5;
            if (Project.AverageType == AverageType.Minute10)
                return 10;
            if (Project.AverageType == AverageType.Minute15)
                return 15;
            if (Project.AverageType == AverageType.Minute30)
                return 30;
            if (Project.AverageType == AverageType.Minute60)
                return 60;
            if (Project.AverageType == AverageType.Realtime)
                return 0;
            // Any averaging type not listed above falls back to 5 minutes.
            return 5;
        }

        #endregion

        #region 风矢图垂直方向光标变化处理


        /// <summary>
        /// Shows only the marker chart and rebuilds its source from the barb cursor's gates,
        /// copying range, speed, direction, SNR and vertical flow.
        /// </summary>
        private void OnWindBarbVerticalCursorChangedDelegate(List<WindSimpleData> datas)
        {
            _windProfileLine.Visibility = System.Windows.Visibility.Hidden;
            _windMarkerChart.Visibility = System.Windows.Visibility.Visible;
            _verticalWindHis.Visibility = System.Windows.Visibility.Hidden;

            // The source is cleared before adding, so the chart holds only the column under the
            // current cursor.
            _windProfileDataSource.Clear();
            datas.ForEach(d =>
            {
                WindRawData dataPoint = new WindRawData
                {
                    Range = d.Range,
                    WindSpeed = d.WindSpeed,
                    WindDirection = d.WindDirection,
                    WindSNR = d.WindSNR,
                    VerticalAirFlow = d.VerticalAirFlow
                };
                _windProfileDataSource.Add(dataPoint);
            });
        }

        #endregion

        #region Plot垂直方向选择发生变化的时候的两个图形的变化处理

        /// <summary>
        /// The line receives the selected points, but this handler ends with the line hidden and
        /// the marker chart visible and empty.
        /// </summary>
        private void OnPlotVerticalSelectionChangedDelegate(List<Point> datas)
        {
            _windMarkerChart.Visibility = System.Windows.Visibility.Hidden;
            _windProfileLine.Visibility = System.Windows.Visibility.Visible;

            _windProfileLine.DataSource = datas.AsDataSource();
            _windProfileLine.Visibility = System.Windows.Visibility.Hidden;
            _windMarkerChart.Visibility = System.Windows.Visibility.Visible;
            _windProfileDataSource.Clear();
        }

        #endregion

        #region 风速 方向 垂直风速 图像ToString代码
        private void OnPlotHeatmapSelected(int datatype)
        {

            // Only speed, direction and vertical heatmaps set the legend text of the profile line;
            // power spectrum leaves the legend as it is.
            if (datatype == DataVisualBuilder.FlagSpeed || datatype == DataVisualBuilder.FlagDirection || datatype == DataVisualBuilder.FlagVertical)
            {
                (_windProfileLine.Description as PenDescription).DescriptionString = WindDataTypeToNameConverter.GetDataTypeNameByDataType(datatype);
                NewLegend.SetDescription(_windProfileLine, _windProfileLine.Description.Brief);
            }

            // The axis caption follows the unit of the data: speed-like types, power spectrum
            // included, use m/s and direction uses degrees.
            if (datatype == DataVisualBuilder.FlagSpeed || datatype == DataVisualBuilder.PowerSpectrum || datatype == DataVisualBuilder.FlagVertical)
                _windProfilePlotterFoot.Text = "速度(m/s)";
            else if (datatype == DataVisualBuilder.FlagDirection)
                _windProfilePlotterFoot.Text = "方向 (°)";
        }

        #endregion

        #region 风速 方向 垂直风速 ToString代码
        /// <summary>
        /// Clears the profile line's legend text when a speed, direction or vertical heatmap is
        /// removed.
        /// </summary>
        private void OnPlotHeatmapRemoving(int datatype)
        {
            if (datatype == DataVisualBuilder.FlagSpeed || datatype == DataVisualBuilder.FlagDirection || datatype == DataVisualBuilder.FlagVertical)
            {
                NewLegend.SetDescription(_windProfileLine, null);
            }
        }

        #endregion

        /// <summary>
        /// The settings run first so that _ranges holds the intervals before the worker thread
        /// builds the roses at its end.
        /// </summary>
        public void ForceReloadData()
        {
            LoadWindSettings();
            LoadWindDataFromProject();
        }

        /// <summary>
        /// 加载工程数据
        /// </summary>
        private void LoadWindDataFromProject()
        {
            /// 创建一个 工作控件到界面上
            var mask = new SystemLoadingControl();

            // The mask spans every row and column of the layout grid so that it covers the whole
            // control.
            if (layout.ColumnDefinitions.Count > 0)
                mask.SetValue(Grid.ColumnSpanProperty, layout.ColumnDefinitions.Count);
            if (layout.RowDefinitions.Count > 0)
                mask.SetValue(Grid.RowSpanProperty, layout.RowDefinitions.Count);

            // Each UI change on this worker thread goes through Dispatcher.Invoke, and the thread
            // is started without being joined, so the method returns at once.
            var t = new System.Threading.Thread(() =>
                {
                    this.Dispatcher.Invoke(new Action(() =>
                        {
                            layout.Children.Add(mask);
                            mask.Processing();
                        }));

                    /// 挂死一会 看看 loading信息是否正常显示
                    System.Threading.Thread.Sleep(1000);

                    /// 这句话可能导致非常耗时的操作，故采用这种Invoke的方式来执行
                    if (!isLoading)
                        LoadWindData();

                    this.Dispatcher.Invoke(new Action(() =>
                        {
                            mask.Done();
                        }));

                    /// 再 Sleep一下 让 "Complted" 文字显示足够的时间在执行下面的移除操作
                    System.Threading.Thread.Sleep(1000);

                    this.Dispatcher.Invoke(new Action(() =>
                        {
                            layout.Children.Remove(mask);
                        }));

                    // The roses are built after the load has run on the UI thread, so they use the
                    // freshly filled _windSimpleDatas.
                    LoadWindRose();
                });
            t.Start();
        }

        /// <summary>
        /// 载入设置
        /// </summary>
        private void LoadWindSettings()
        {
            // Settings are kept in an XML file next to the application.
            var settingPath = System.IO.Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, "WindDataView.Settings");

            WindDataViewSettings settings = null;
            // The intervals are cleared on the UI thread because _ranges is bound to the list box.
            this.Dispatcher.Invoke(new Action(() => { _ranges.Clear(); }));
            if (System.IO.File.Exists(settingPath))
            {
                settings = Serializer.FromXMLFile<WindDataViewSettings>(settingPath);
            }
            else
            {
                // When there is no settings file, five intervals are made, 0–100, 100–200 and so
                // on up to 400–500 m, and written to the file so the next load reads them from
                // there.
                settings = new WindDataViewSettings();
                settings.RangeDisplayItems = new HeightRangeDisplayModel[5];
                for (int i = 0; i < 5; ++i)
                {
                    var fill = Microsoft.Research.DynamicDataDisplay.ColorHelper.RandomBrush;
                    // The stroke is cloned before the opacity is lowered, so the outline stays
                    // opaque while the fill drops to 0.1.
                    var stroke = fill.Clone();
                    fill.Opacity = 0.1;
                    settings.RangeDisplayItems[i] = new HeightRangeDisplayModel()
                    {
                        Range = new HeightRange(100 * i, 100 * (i + 1)),
                        FillBrush = fill,
                        StrokeBrush = stroke
                    };
                }
                Serializer.ToXMLFile<WindDataViewSettings>(settings, settingPath);
            }

            for (int i = 0; i < settings.RangeDisplayItems.Length; ++i)
            {
                // Capturing i in the lambda works because Invoke blocks until the delegate has
                // run, so i is read before it is incremented.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    // Copies each item into a new model and leaves the deserialized settings
                    // untouched.
                    _ranges.Add(new HeightRangeDisplayModel()
                    {
                        Range = settings.RangeDisplayItems[i].Range,
                        StrokeBrush = settings.RangeDisplayItems[i].StrokeBrush,
                        FillBrush = settings.RangeDisplayItems[i].FillBrush
                    });
                }));
            }
        }

        /// <summary>
        /// 载入风速数据画图
        /// </summary>
        private void LoadWindData()
        {
            // Set on the calling thread before the work is queued, so checks made right after this
            // call already see a load as pending.
            isLoading = true;

            // The whole read loop runs on the UI thread inside one dispatched delegate. Updates to
            // the builder are suspended until the end so that the graph does not redraw after
            // every record.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                // The lists are read on the UI thread, so they are cleared there too.
                _windRawDatas.Clear();
                _windSimpleDatas.Clear();
                _windVisualBuilder.ClearData();
                _windVisualBuilder.SuspendUpdate();
                DateTime dt = DateTime.MinValue;
                GeoLocation gl = null;
                WindData data = null;

                // Gate spacing in metres, with a default of 30; it is used as the height bin of
                // each column added to the builder.
                float bin = 30f;

                _dataLoader.BeginLoadWindData();
                while (true)
                {
                    data = _dataLoader.GetNextWindData();
                    if (data == null)
                    {
                        break;
                    }

                    // Records with more than two gates reset the bin from the first two ranges;
                    // for example, ranges 60 and 90 give 30. Records with fewer gates keep the
                    // previous value.
                    if (data.Datas.Length > 2)
                        bin = data.Datas[1].Range - data.Datas[0].Range;

                    _windRawDatas.Add(data);

                    // The gates are copied into simple records because the power-spectrum path
                    // takes a whole profile rather than a single value array.
                    WindSimpleData[] wsdata = new WindSimpleData[data.Datas.Length];
                    for (int i = 0; i < data.Datas.Length; ++i)
                    {
                        wsdata[i] = new WindSimpleData
                        {
                            Range = data.Datas[i].Range,
                            WindDirection = data.Datas[i].WindDirection,
                            WindSpeed = data.Datas[i].WindSpeed,
                            WindSNR = data.Datas[i].WindSNR,
                            VerticalAirFlow = data.Datas[i].VerticalAirFlow
                        };
                    }

                    var profile = new WindProfileData { AcquiredAt = data.AcquiredTime, ProfileData = wsdata };

                    // Each record adds one column of the selected type. Direction and speed use
                    // polar mode and vertical flow uses Mercator; any other type adds nothing to
                    // the graph but is still cached.
                    switch (_selectedDataType)
                    {
                        case DataVisualBuilder.PowerSpectrum:
                        {
                            _windVisualBuilder.AddData(new int[] { DataVisualBuilder.PowerSpectrum }, new object[] { profile });
                        }
                        break;
                        case DataVisualBuilder.FlagDirection:
                        {
                            float[] directions = this.ConvertDataFromWind(DataVisualBuilder.FlagDirection, data.Datas);
                            _windVisualBuilder.AddData(_selectedDataType, directions, 90f, 0f, bin, data.AcquiredTime, GraphProjection.UsePolarMode);
                        }
                        break;
                        case DataVisualBuilder.FlagSpeed:
                        {
                            float[] speeds = this.ConvertDataFromWind(DataVisualBuilder.FlagSpeed, data.Datas);
                            _windVisualBuilder.AddData(_selectedDataType, speeds, 90f, 0f, bin, data.AcquiredTime, GraphProjection.UsePolarMode);
                        }
                        break;
                        case DataVisualBuilder.FlagVertical:
                        {
                            float[] verticals = this.ConvertDataFromWind(DataVisualBuilder.FlagVertical, data.Datas);
                            _windVisualBuilder.AddData(_selectedDataType, verticals, 90f, 0f, bin, data.AcquiredTime, GraphProjection.UseMercartor);
                        }
                        break;
                        default:
                            break;
                    }

                    // Every gate of every record goes into one flat list, so the roses can filter
                    // it by height across all times.
                    _windSimpleDatas.AddRange(data.Datas);

                    // Only the last record's time and location remain after the loop; they move
                    // the cursor and set SelectedLocation.
                    dt = data.AcquiredTime;
                    gl = data.Location;
                }
                // Cleared before updates resume, so a type change made after this point can start
                // a new load.
                isLoading = false;
                _windVisualBuilder.ResumeUpdate();
                SelectedDateTime = Helper.ToPlotValue(dt);
                SelectedLocation = gl;
                _windPlotter.FitToView();
                _windProfilePlotter.FitToView();
            }));
        }

        /// <summary>
        /// 计算并载入玫瑰图
        /// </summary>
        private void LoadWindRose()
        {
            // Rebuilds both roses on the UI thread, one polygon per height interval, in the order
            // of _ranges so that the chart lists keep the same indices.
            this.Dispatcher.Invoke(new Action(() =>
            {
                _windRosePlotter.Children.RemoveAll<LidarWare.Controls.WPF.PolygonChart>();
                _windSpeedPlotter.Children.RemoveAll<LidarWare.Controls.WPF.PolygonChart>();

                _windFreqCharts.Clear();
                _windSpeedCharts.Clear();

                for (int i = 0; i < _ranges.Count; ++i)
                {
                    var windFreqChart = AddRangeFreq(_ranges[i]);
                    var windSpeedChart = AddRangeSpeed(_ranges[i]);

                    var freqDatas = GetLevelFreqDatas(_ranges[i]);
                    var speedDatas = GetLevelSpeedDatas(_ranges[i]);

                    // Each chart gets the sixteen sector values computed from the gates whose
                    // range falls inside the interval.
                    windFreqChart.DataSource.AppendMany(freqDatas);
                    windSpeedChart.DataSource.AppendMany(speedDatas);
                }
            }));
        }

        /// <summary>
        /// 根据参数转换wind数据
        /// </summary>
        /// <param name="type"></param>
        /// <param name="datas"></param>
        /// <returns></returns>
        private float[] ConvertDataFromWind(int type, WindRawData[] datas)
        {
            // Returns one value per gate for speed, direction or vertical flow; any other type
            // gives an array of zeros.
            float[] values = new float[datas.Length];
            switch (type)
            {
                case DataVisualBuilder.FlagSpeed:
                    for (int i = 0; i < datas.Length; ++i)
                    {
                        values[i] = datas[i].WindSpeed;
                    }
                    break;
                case DataVisualBuilder.FlagDirection:
                    for (int i = 0; i < datas.Length; ++i)
                    {
                        values[i] = datas[i].WindDirection;
                    }
                    break;
                case DataVisualBuilder.FlagVertical:
                    for (int i = 0; i < datas.Length; ++i)
                    {
                        values[i] = datas[i].VerticalAirFlow;
                    }
                    break;
            }

            return values;
        }

        /// <summary>
        /// 高度刻度文本
        /// </summary>
        /// <param name="tick"></param>
        /// <returns></returns>
        private string GetTickLableString(LabelTickInfo<double> tick)
        {
            // Below 1 the label keeps one decimal in metres, below 1000 it is whole metres, and
            // above that it is kilometres with one decimal; for example, 0.5 gives "0.5m", 250
            // gives "250m" and 1500 gives "1.5km".
            String textLable;
            if (tick.Tick < 1)
                textLable = String.Format("{0:F1}m", tick.Tick);
            else
            {
                if (tick.Tick < 1000)
                    textLable = String.Format("{0:F0}m", tick.Tick);
                else
                    textLable = String.Format("{0:F1}km", tick.Tick / 1000);
            }
            return textLable;
        }

        /// <summary>
        /// 添加高度区间
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _btnAddRange_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is added while no project is loaded.
            if (Project == null)
                return;

            if (string.IsNullOrEmpty(_txbRangeMax.Text))
            {
                MessageBox.Show("请输入高度最大值");
                _txbRangeMax.Focus();
                return;
            }
            else if (string.IsNullOrEmpty(_txbRangeMin.Text))
            {
                MessageBox.Show("请输入高度最小值");
                _txbRangeMin.Focus();
                return;
            }

            double max = double.NaN;
            double min = double.NaN;

            // Both bounds must parse as numbers; min and max are added as they are entered, with
            // no ordering check.
            if (!double.TryParse(_txbRangeMax.Text, out max))
            {
                MessageBox.Show("高度最大值错误，请输入数值");
                _txbRangeMax.Focus();
                return;
            }

            if (!double.TryParse(_txbRangeMin.Text, out min))
            {
                MessageBox.Show("高度最小值错误，请输入数值");
                _txbRangeMin.Focus();
                return;
            }

            // The fill is more transparent here than in the default intervals, 0.15 against 0.1,
            // while the cloned stroke stays opaque.
            var fill = Microsoft.Research.DynamicDataDisplay.ColorHelper.RandomBrush;
            var stroke = fill.Clone();
            fill.Opacity = 0.15;
            var rModel = new HeightRangeDisplayModel()
            {
                Range = new HeightRange(min, max),
                StrokeBrush = stroke,
                FillBrush = fill
            };
            // The new model is added to _ranges before its two charts, so all three lists stay at
            // the same index for RemoveRange.
            _ranges.Add(rModel);

            var windFreqChart = AddRangeFreq(rModel);
            var windSpeedChart = AddRangeSpeed(rModel);

            // The rose data comes from the gates already cached, so the new interval reflects the
            // last load without reading the data again.
            var freqDatas = GetLevelFreqDatas(rModel);
            var speedDatas = GetLevelSpeedDatas(rModel);

            windFreqChart.DataSource.AppendMany(freqDatas);
            windSpeedChart.DataSource.AppendMany(speedDatas);
        }

        /// <summary>
        /// 移除高度区间
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _btnRemove_Click(object sender, RoutedEventArgs e)
        {
            if (Project == null)
                return;

            // The index of the selected row is also the index of that interval's charts in both
            // chart lists.
            if (_lbxRanges.SelectedItem != null)
            {
                RemoveRange(_lbxRanges.SelectedIndex);
            }
        }

        /// <summary>
        /// Creates the frequency polygon with the interval's brushes and records it in the list and
        /// in the plotter.
        /// </summary>
        private LidarWare.Controls.WPF.PolygonChart AddRangeFreq(HeightRangeDisplayModel rModel)
        {
            LidarWare.Controls.WPF.PolygonChart freqPC = new LidarWare.Controls.WPF.PolygonChart();
            freqPC.Stroke = rModel.StrokeBrush;
            freqPC.Fill = rModel.FillBrush;
            _windFreqCharts.Add(freqPC);
            _windRosePlotter.Children.Add(freqPC);
            return freqPC;
        }

        /// <summary>
        /// Same as AddRangeFreq, for the speed rose.
        /// </summary>
        private LidarWare.Controls.WPF.PolygonChart AddRangeSpeed(HeightRangeDisplayModel rModel)
        {
            LidarWare.Controls.WPF.PolygonChart speedPC = new LidarWare.Controls.WPF.PolygonChart();
            speedPC.Stroke = rModel.StrokeBrush;
            speedPC.Fill = rModel.FillBrush;
            _windSpeedCharts.Add(speedPC);
            _windSpeedPlotter.Children.Add(speedPC);
            return speedPC;
        }

        /// <summary>
        /// Gates count when Min &lt;= Range &lt; Max, so a gate exactly on a shared boundary goes
        /// to the upper interval only. The output has one direction–frequency pair per rose sector.
        /// </summary>
        private List<RadarPlotterData> GetLevelFreqDatas(HeightRangeDisplayModel rModel)
        {
            List<RadarPlotterData> datas = new List<RadarPlotterData>();

            double[] directions = new double[_roseDirs.Length];
            double[] frequencies = new double[_roseDirs.Length];

            // An interval with no gates passes an empty array to the rose calculation.
            var dataArray = _windSimpleDatas.Where(w => w.Range >= rModel.Range.Min && w.Range < rModel.Range.Max).ToArray();

            WindDSP.ComputeWindFrequencyRose(dataArray, _roseDirs.Length, directions, frequencies);

            RadarPlotterData[] rds = new RadarPlotterData[directions.Length];
            for (int i = 0; i < directions.Length; ++i)
                rds[i] = new RadarPlotterData(directions[i], frequencies[i]);

            datas.AddRange(rds);
            return datas;
        }

        /// <summary>
        /// Builds one direction–speed pair per rose sector from the gates in the interval.
        /// </summary>
        private List<RadarPlotterData> GetLevelSpeedDatas(HeightRangeDisplayModel rModel)
        {
            List<RadarPlotterData> datas = new List<RadarPlotterData>();

            double[] directions = new double[_roseDirs.Length];
            double[] speeds = new double[_roseDirs.Length];
            var dataArray = _windSimpleDatas.Where(w => w.Range >= rModel.Range.Min && w.Range < rModel.Range.Max).ToArray();
            WindDSP.ComputeWindSpeedRose(dataArray, _roseDirs.Length, directions, speeds);

            RadarPlotterData[] rds = new RadarPlotterData[directions.Length];
            for (int i = 0; i < directions.Length; ++i)
                rds[i] = new RadarPlotterData(directions[i], speeds[i]);

            datas.AddRange(rds);
            return datas;
        }

        /// <summary>
        /// The charts are found by reference to their stroke brush, which belongs to a single
        /// interval. SingleOrDefault throws if two charts in one plotter share that brush.
        /// </summary>
        private void RemoveRange(int index)
        {
            _ranges.RemoveAt(index);

            var childRose = _windRosePlotter.Children.SingleOrDefault(c => c is LidarWare.Controls.WPF.PolygonChart
                && (c as LidarWare.Controls.WPF.PolygonChart).Stroke == _windFreqCharts[index].Stroke);

            var childSpeed = _windSpeedPlotter.Children.SingleOrDefault(c => c is LidarWare.Controls.WPF.PolygonChart
                && (c as LidarWare.Controls.WPF.PolygonChart).Stroke == _windSpeedCharts[index].Stroke);

            this.Dispatcher.Invoke(new Action(() =>
                {
                    _windRosePlotter.Children.Remove(childRose);
                    _windSpeedPlotter.Children.Remove(childSpeed);
                }));

            // The chart lists are trimmed at the same index as _ranges so the three stay aligned.
            _windFreqCharts.RemoveAt(index);
            _windSpeedCharts.RemoveAt(index);
        }

        /// <summary>
        /// 加载新数据
        /// </summary>
        public void OnLoading()
        {
            // Every notification is posted with BeginInvoke, so these methods can be called from
            // any thread; each Begin call should be paired with the matching End call.
            this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    _windPlotter.BeginLongOperation();
                    _windProfilePlotter.BeginLongOperation();
                }));
        }

        /// <summary>
        /// 加载新数据完成
        /// </summary>
        public void OnEndLoading()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                _windPlotter.EndLongOperation();
                _windProfilePlotter.EndLongOperation();
            }));
        }

        /// <summary>
        /// 加载计算后数据
        /// </summary>
        public void OnLoadingCaculatedDataBegin()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                _windPlotter.BeginLongOperation();
                _windProfilePlotter.BeginLongOperation();
            }));
        }

        /// <summary>
        /// 加载计算后数据完成
        /// </summary>
        public void OnLoadingCaculatedDataEnd()
        {
            // Unlike OnEndLoading, this also fits both plotters to the loaded data.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                _windPlotter.EndLongOperation();
                _windProfilePlotter.EndLongOperation();
                _windPlotter.FitToView();
                _windProfilePlotter.FitToView();
            }));
        }


    }
}
