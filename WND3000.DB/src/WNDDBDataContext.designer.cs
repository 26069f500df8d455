#pragma warning disable 1591

namespace WND3000.DB
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Data;
	using System.Linq.Expressions;
	using System.ComponentModel;
	using System;

	[global::System.Data.Linq.Mapping.DatabaseAttribute(Name="AVORS_WND")]
	public class WNDDBDataContext : System.Data.Linq.DataContext
	{
		
		private static System.Data.Linq.Mapping.MappingSource mappingSource = new AttributeMappingSource();
		
    public WNDDBDataContext() : 
				base(global::WND3000.DB.Properties.Settings.Default.AVORS_WNDConnectionString, mappingSource)
		{
		}

		public WNDDBDataContext(string connection) : 
				base(connection, mappingSource)
		{
		}
		
		public WNDDBDataContext(System.Data.IDbConnection connection) : 
				base(connection, mappingSource)
		{
		}
		
		public WNDDBDataContext(string connection, System.Data.Linq.Mapping.MappingSource mappingSource) : 
				base(connection, mappingSource)
		{
		}
		
		public WNDDBDataContext(System.Data.IDbConnection connection, System.Data.Linq.Mapping.MappingSource mappingSource) : 
				base(connection, mappingSource)
		{
		}
		
		public System.Data.Linq.Table<wind_data> wind_data
		{
			get
			{
				return this.GetTable<wind_data>();
			}
		}
	}

	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.wind_data")]
	public class wind_data : System.ComponentModel.INotifyPropertyChanging, System.ComponentModel.INotifyPropertyChanged
	{
		
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private System.DateTime _acq_time;
		
		private float _resolution;
		
		private int _door_length;
		
		private System.Data.Linq.Binary _data;
		
		private float _heading;
		
		private float _pitch;
		
		private System.Nullable<float> _latitude;
		
		private System.Nullable<float> _longitude;
		
		private System.Nullable<float> _altitude;

		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
    public wind_data()
		{
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_acq_time", DbType="DateTime NOT NULL", IsPrimaryKey=true)]
		public System.DateTime acq_time
		{
			get
			{
				return this._acq_time;
			}
			set
			{
				if ((this._acq_time != value))
				{
					this.SendPropertyChanging();
					this._acq_time = value;
					this.SendPropertyChanged("acq_time");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_resolution", DbType="Float NOT NULL")]
		public float resolution
		{
			get
			{
				return this._resolution;
			}
			set
			{
				if ((this._resolution != value))
				{
					this.SendPropertyChanging();
					this._resolution = value;
					this.SendPropertyChanged("resolution");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_door_length", DbType="Int NOT NULL")]
		public int door_length
		{
			get
			{
				return this._door_length;
			}
			set
			{
				if ((this._door_length != value))
				{
					this.SendPropertyChanging();
					this._door_length = value;
					this.SendPropertyChanged("door_length");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_data", DbType="Image NOT NULL", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		public System.Data.Linq.Binary data
		{
			get
			{
				return this._data;
			}
			set
			{
				if ((this._data != value))
				{
					this.SendPropertyChanging();
					this._data = value;
					this.SendPropertyChanged("data");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_heading", DbType="Float NOT NULL")]
		public float heading
		{
			get
			{
				return this._heading;
			}
			set
			{
				if ((this._heading != value))
				{
					this.SendPropertyChanging();
					this._heading = value;
					this.SendPropertyChanged("heading");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_pitch", DbType="Float NOT NULL")]
		public float pitch
		{
			get
			{
				return this._pitch;
			}
			set
			{
				if ((this._pitch != value))
				{
					this.SendPropertyChanging();
					this._pitch = value;
					this.SendPropertyChanged("pitch");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_latitude", DbType="Float")]
		public System.Nullable<float> latitude
		{
			get
			{
				return this._latitude;
			}
			set
			{
				if ((this._latitude != value))
				{
					this.SendPropertyChanging();
					this._latitude = value;
					this.SendPropertyChanged("latitude");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_longitude", DbType="Float")]
		public System.Nullable<float> longitude
		{
			get
			{
				return this._longitude;
			}
			set
			{
				if ((this._longitude != value))
				{
					this.SendPropertyChanging();
					this._longitude = value;
					this.SendPropertyChanged("longitude");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_altitude", DbType="Float")]
		public System.Nullable<float> altitude
		{
			get
			{
				return this._altitude;
			}
			set
			{
				if ((this._altitude != value))
				{
					this.SendPropertyChanging();
					this._altitude = value;
					this.SendPropertyChanged("altitude");
				}
			}
		}

		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		
		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
#pragma warning restore 1591
