using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Text;
using ObdaFen.Protocols.Xcp;
using ObdaFen.Protocols.Xcp.Interfaces;
using ObdaFen.Core.XCP;

namespace ObdaFen.Protocols.Xcp
{
	/// <summary>
	/// Holds one device's variables and conversion data, keyed by name with one entry per name.
	/// ResolveComputeMethods links each variable to entries in the other dictionaries, so it must
	/// run after all collections and ModParameters are filled.
	/// </summary>
	[Serializable()]
	public class ASAPDevice : ISerializable, INotifyPropertyChanged, IDisposable
	{
		private string mName;
		private string mLongIdentifier;
		private ModCom? mModCom;
		private ModPar mModPar;

		private Dictionary<string, Measurement> mMeasurements;
		private Dictionary<string, Characteristic> mCharacteristics;
		private Dictionary<string, CompuMethod> mCompuMethods;
		private Dictionary<string, CompuTab> mCompuTables;
		private Dictionary<string, CompuVerbalTab> mCompuVerbalTables;
		private Dictionary<string, Function> mFunctions;
		private Dictionary<string, RecordLayout> mRecordLayouts;
		private Dictionary<string, AxisPoints> mAxisPoints;

		private XCPCommon mXCPCommon;
		private List<XCPOnCAN> mCANInstances;
		private List<XCPOnTcpIp> mTcpIpInstances;

		/// <summary>
		/// Name
		/// </summary>
		public string Name
		{
			get { return mName; }
		}

		/// <summary>
		/// Longid
		/// </summary>
		public string LongIdentifier
		{
			get
			{
				return mLongIdentifier;
			}
		}

		/// <summary>
		/// Mod common
		/// </summary>
		public ModCom? ModCommon
		{
			set
			{
				mModCom = value;
			}
			get
			{
				return mModCom;
			}
		}

		/// <summary>
		/// Mod par
		/// </summary>
		public ModPar ModParameters
		{
			set
			{
				mModPar = value;
			}
			get
			{
				return mModPar;
			}
		}

		/// <summary>
		/// Gets if there are any measurements defined
		/// </summary>
		public bool HasMeasurements
		{
			get { return mMeasurements.Count > 0; }
		}

		/// <summary>
		/// Gets measurement count
		/// </summary>
		public int MeasurementCount
		{
			get { return mMeasurements.Count; }
		}

		/// <summary>
		/// Measurement dictionary
		/// </summary>
		public Dictionary<string, Measurement> Measurements
		{
			// Returns the live dictionary. Entries added through it bypass the duplicate skip of
			// AddMeasurement, and Dictionary.Add throws on a duplicate instead.
			get { return mMeasurements; }
		}

		/// <summary>
		/// Status boolean indicating whether or not characteristic variables are defined
		/// </summary>
		public bool HasCharacteristics
		{
			get { return mCharacteristics.Count > 0; }
		}

		/// <summary>
		/// Number of characteristics defined for the selected device
		/// </summary>
		public int CharacteristicCount
		{
			get { return mCharacteristics.Count; }
		}

		/// <summary>
		/// Characterisitc dictionary
		/// </summary>
		public Dictionary<string, Characteristic> Characteristics
		{
			get { return mCharacteristics; }
		}

		/// <summary>
		/// Boolean status if compute methods are defined
		/// </summary>
		public bool HasComputeMethods
		{
			get { return mCompuMethods.Count > 0; }
		}

		/// <summary>
		/// Gets number of compute methods defined
		/// </summary>
		public int ComputeMethodsCount
		{
			get { return mCompuMethods.Count; }
		}

		/// <summary>
		/// Compute method dictionary
		/// </summary>
		public Dictionary<string, CompuMethod> ComputeMethods
		{
			get { return mCompuMethods; }
		}

		/// <summary>
		/// Boolean status if computet tables are defined
		/// </summary>
		public bool HasComputeTables
		{
			get { return mCompuTables.Count > 0; }
		}

		/// <summary>
		/// Gets number of computet tables defined
		/// </summary>
		public int ComputeTablesCount
		{
			get { return mCompuTables.Count; }
		}

		/// <summary>
		/// Computet tables dictionary
		/// </summary>
		public Dictionary<string, CompuTab> ComputeTables
		{
			get { return mCompuTables; }
		}

		/// <summary>
		/// Status boolean indicating if compute verbal tables are registered or not
		/// </summary>
		public bool HasComputeVerbalTables
		{
			get { return mCompuVerbalTables.Count > 0; }
		}

		/// <summary>
		/// Gets count of compute verbal tables currently avilable
		/// </summary>
		public int ComputeVerbalTablesCount
		{
			get { return mCompuVerbalTables.Count; }
		}

		/// <summary>
		/// Compute verbl tables dictionary
		/// </summary>
		public Dictionary<string, CompuVerbalTab> ComputeVerbalTables
		{
			get { return mCompuVerbalTables; }
		}

		public int AxisPointsCount
		{
			get { return mAxisPoints.Count; }
		}

		public bool HasAxisPoints
		{
			get { return AxisPointsCount > 0; }
		}

		public Dictionary<string, AxisPoints> AxisPoints
		{
			get { return mAxisPoints; }
		}

		/// <summary>
		/// Gets boolean status of whthet functions are defined
		/// </summary>
		public bool HasFunctions
		{
			get { return mFunctions.Count > 0; }
		}

		/// <summary>
		/// Gets number of functions defiend
		/// </summary>
		public int FunctionsCount
		{
			get { return mFunctions.Count; }
		}

		/// <summary>
		/// Functions dictionary
		/// </summary>
		public Dictionary<string, Function> Functions
		{
			get { return mFunctions; }
		}

		/// <summary>
		/// Status boolean indicating whether or not record layouts are defined
		/// </summary>
		public bool HasRecordLayouts
		{
			get { return mRecordLayouts.Count > 0; }
		}

		/// <summary>
		/// Gets number of defined record layouts
		/// </summary>
		public int RecordLayoutsCount
		{
			get { return mRecordLayouts.Count; }
		}

		/// <summary>
		/// Record layouts dictionary
		/// </summary>
		public Dictionary<string, RecordLayout> RecordLayouts
		{
			get { return mRecordLayouts; }
		}

		/// <summary>
		/// XCP properties defined by common part
		/// </summary>
		public XCPCommon XCPCommon
		{
			get
			{
				return mXCPCommon;
			}
			set
			{
				mXCPCommon = value;
			}
		}

		/// <summary>
		/// XCP on CAN instances
		/// </summary>
		public IEnumerable<XCPOnCAN> XCPOnCANInstances
		{
			get { return mCANInstances; }
		}

		/// <summary>
		/// Boolean status representing if the XCP variables were defines w/ xcp on can
		/// </summary>
		public bool SupportsXCPOnCAN
		{
			get { return XCPOnCANInstanceCount > 0; }
		}

		/// <summary>
		/// Gets count of xcp on can instances
		/// </summary>
		public int XCPOnCANInstanceCount
		{
			get { return mCANInstances.Count; }
		}

		/// <summary>
		/// Ton tcpip instance gettter
		/// </summary>
		public IEnumerable<XCPOnTcpIp> XCPOnTcpIpInstances
		{
			get { return mTcpIpInstances; }
		}

		/// <summary>
		/// Boolean state indicating if xcp on ip instances are defined
		/// </summary>
		public bool SupportsXCPOnTcpIp
		{
			get { return XCPOnTcpIpInstanceCount > 0; }
		}

		/// <summary>
		/// Gets count of xcp on ip instances
		/// </summary>
		public int XCPOnTcpIpInstanceCount
		{
			get { return mTcpIpInstances.Count; }
		}

		/// <summary>
		/// Class constructor
		/// <param name="name">Controller name</param>
		/// <param name="longid">Long ID of the controller</param>
		/// </summary>
		public ASAPDevice(string name, string longid)
		{
			mName = name;
			mLongIdentifier = longid;

			// A new ModCom? has no value, so ModCommon reads as null until assigned.
			mModCom = new ModCom?();
			// ModParameters and XCPCommon start null. ResolveComputeMethods needs ModParameters
			// set once any characteristic or axis point has a conversion reference.
			mModPar = null;

			mMeasurements = new Dictionary<string, Measurement>();
			mCharacteristics = new Dictionary<string, Characteristic>();
			mCompuMethods = new Dictionary<string, CompuMethod>();
			mCompuTables = new Dictionary<string, CompuTab>();
			mCompuVerbalTables = new Dictionary<string, CompuVerbalTab>();
			mFunctions = new Dictionary<string, Function>();
			mRecordLayouts = new Dictionary<string, RecordLayout>();
			mAxisPoints = new Dictionary<string, AxisPoints>();

			mXCPCommon = null;
			mCANInstances = new List<XCPOnCAN>();
			mTcpIpInstances = new List<XCPOnTcpIp>();
		}

		// Constructor is called when an object is deserialized. 
		public ASAPDevice(SerializationInfo info, StreamingContext context)
		{
			// Entry names read here must match those written in GetObjectData.
			mName = info.GetString("Name");
			mLongIdentifier = info.GetString("LongIdentifier");
			mModCom = (Nullable<ModCom>)info.GetValue("ModCommon", typeof(Nullable<ModCom>));
			mModPar = (ModPar)info.GetValue("ModParameters", typeof(ModPar));
			mMeasurements = (Dictionary<string, Measurement>)info.GetValue("Measurements", typeof(Dictionary<string, Measurement>));
			mCharacteristics = (Dictionary<string, Characteristic>)info.GetValue("Characteristics", typeof(Dictionary<string, Characteristic>));
			mCompuMethods = (Dictionary<string, CompuMethod>)info.GetValue("ComputeMethods", typeof(Dictionary<string, CompuMethod>));
			mCompuTables = (Dictionary<string, CompuTab>)info.GetValue("ComputeTables", typeof(Dictionary<string, CompuTab>));
			mCompuVerbalTables = (Dictionary<string, CompuVerbalTab>)info.GetValue("ComputeVerbalTables", typeof(Dictionary<string, CompuVerbalTab>));
			mFunctions = (Dictionary<string, Function>)info.GetValue("Functions", typeof(Dictionary<string, Function>));
			mRecordLayouts = (Dictionary<string, RecordLayout>)info.GetValue("RecordLayouts", typeof(Dictionary<string, RecordLayout>));

			mAxisPoints = (Dictionary<string, AxisPoints>)info.GetValue("AxisPoints", typeof(Dictionary<string, AxisPoints>));

			mXCPCommon = (XCPCommon)info.GetValue("XCPCommon", typeof(XCPCommon));

			// SerializationInfo.GetValue throws when the named entry is absent. These two lists
			// fall back to empty so a stream without them still loads. Every entry read above has
			// no fallback and must be present.
			try
			{
				mCANInstances = (List<XCPOnCAN>)info.GetValue("CANInstances", typeof(List<XCPOnCAN>));
			}
			catch
			{
				mCANInstances = new List<XCPOnCAN>();
			}
			try
			{
				mTcpIpInstances = (List<XCPOnTcpIp>)info.GetValue("TcpIpInstances", typeof(List<XCPOnTcpIp>));
			}
			catch
			{
				mTcpIpInstances = new List<XCPOnTcpIp>();
			}
		}

		//Serialization function.
		[SecurityPermission(SecurityAction.Demand)]
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// These names are the keys the deserializing constructor reads. Renaming one on either
			// side breaks loading of streams already written.
			info.AddValue("Name", Name);
			info.AddValue("LongIdentifier", LongIdentifier);
			info.AddValue("ModCommon", mModCom);
			info.AddValue("ModParameters", mModPar);

			info.AddValue("Measurements", Measurements);
			info.AddValue("Characteristics", Characteristics);
			info.AddValue("ComputeMethods", ComputeMethods);
			info.AddValue("ComputeTables", ComputeTables);
			info.AddValue("ComputeVerbalTables", ComputeVerbalTables);
			info.AddValue("Functions", Functions);
			info.AddValue("RecordLayouts", RecordLayouts);

			info.AddValue("AxisPoints", AxisPoints);

			info.AddValue("XCPCommon", XCPCommon);
			info.AddValue("CANInstances", mCANInstances);
			info.AddValue("TcpIpInstances", mTcpIpInstances);
		}

		/// <summary>
		/// Add measurement to dictionary
		/// </summary>
		/// <param name="measurement"></param>
		public void AddMeasurement(Measurement measurement)
		{
			// A duplicate name is skipped silently, so the first entry added under a name is kept.
			// A null measurement or a null name throws.
			if (!mMeasurements.ContainsKey(measurement.Name))
			{
				mMeasurements.Add(measurement.Name, measurement);
			}
		}

		/// <summary>
		/// Overload for removing specified measurement
		/// </summary>
		/// <param name="measurement"></param>
		/// <returns></returns>
		public bool RemoveMeasurement(Measurement measurement)
		{
			return mMeasurements.Remove(measurement.Name);
		}

		/// <summary>
		/// Overload for removing specified measurement by string and retreiving result
		/// </summary>
		/// <param name="name"></param>
		/// <param name="measurement"></param>
		/// <returns></returns>
		public bool RemoveMeasurement(string name, out Measurement measurement)
		{
			// If the name is absent, measurement comes back null with false. If present, the
			// removed measurement is handed back.
			if (mMeasurements.TryGetValue(name, out measurement))
			{
				return RemoveMeasurement(name);
			}
			return false;
		}

		/// <summary>
		/// Overload for removing specified measurement by string
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public bool RemoveMeasurement(string name)
		{
			return mMeasurements.Remove(name);
		}

		/// <summary>
		/// Add specified characteristic to dictionary
		/// </summary>
		/// <param name="characteristic"></param>
		public void AddCharacteristic(Characteristic characteristic)
		{
			// Same duplicate rule as AddMeasurement: the first characteristic under a name is
			// kept.
			if (!mCharacteristics.ContainsKey(characteristic.Name))
			{
				mCharacteristics.Add(characteristic.Name, characteristic);
			}
		}

		/// <summary>
		/// Overload for removing specified characteristic
		/// </summary>
		/// <param name="characteristic"></param>
		/// <returns></returns>
		public bool RemoveCharacteristic(Characteristic characteristic)
		{
			return mCharacteristics.Remove(characteristic.Name);
		}

		/// <summary>
		/// Remove characteristic and retrieve result
		/// </summary>
		/// <param name="name"></param>
		/// <param name="characteristic"></param>
		/// <returns></returns>
		public bool RemoveCharacteristic(string name, out Characteristic characteristic)
		{
			if (mCharacteristics.TryGetValue(name, out characteristic))
			{
				return RemoveCharacteristic(name);
			}
			return false;
		}

		/// <summary>
		/// Overload for removing characteristic variable
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public bool RemoveCharacteristic(string name)
		{
			return mCharacteristics.Remove(name);
		}

		/// <summary>
		/// Add specified compute method to the dictionary
		/// </summary>
		/// <param name="computemethod"></param>
		public void AddComputeMethod(CompuMethod computemethod)
		{
			// Same duplicate rule: the first compute method under a name is kept, and later ones
			// are dropped without notice.
			if (!mCompuMethods.ContainsKey(computemethod.Name))
			{
				mCompuMethods.Add(computemethod.Name, computemethod);
			}
		}

		/// <summary>
		/// Overload for removing compute method
		/// </summary>
		/// <param name="computemethod"></param>
		/// <returns></returns>
		public bool RemoveComputeMethod(CompuMethod computemethod)
		{
			return mCompuMethods.Remove(computemethod.Name);
		}

		/// <summary>
		/// Overload for removing compute method and retreiving results
		/// </summary>
		/// <param name="name"></param>
		/// <param name="computemethod"></param>
		/// <returns></returns>
		public bool RemoveComputeMethod(string name, out CompuMethod computemethod)
		{
			if (mCompuMethods.TryGetValue(name, out computemethod))
			{
				return RemoveComputeMethod(name);
			}
			return false;
		}

		/// <summary>
		/// Remove compute method from dictionary
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public bool RemoveComputeMethod(string name)
		{
			return mCompuMethods.Remove(name);
		}

		/// <summary>
		/// Add specified computet table 
		/// </summary>
		/// <param name="computetable"></param>
		public void AddComputeTable(CompuTab computetable)
		{
			if (!mCompuTables.ContainsKey(computetable.Name))
			{
				mCompuTables.Add(computetable.Name, computetable);
			}
		}

		/// <summary>
		/// Overload remove compute table
		/// </summary>
		/// <param name="computetable"></param>
		public bool RemoveComputeTable(CompuTab computetable)
		{
			return mCompuTables.Remove(computetable.Name);
		}

		/// <summary>
		/// Remove compute table and retrieve results
		/// </summary>
		/// <param name="name"></param>
		/// <param name="computetable"></param>
		public bool RemoveComputeTable(string name, out CompuTab computetable)
		{
			if (mCompuTables.TryGetValue(name, out computetable))
			{
				return RemoveComputeTable(name);
			}
			return false;
		}

		/// <summary>
		/// Remove compute table from dictionary
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public bool RemoveComputeTable(string name)
		{
			return mCompuTables.Remove(name);
		}

		/// <summary>
		/// Add compute verbl table to dictionary
		/// </summary>
		/// <param name="computevtable"></param>
		public void AddComputeVerbalTable(CompuVerbalTab computevtable)
		{
			if (!mCompuVerbalTables.ContainsKey(computevtable.Name))
			{
				mCompuVerbalTables.Add(computevtable.Name, computevtable);
			}
		}

		/// <summary>
		/// Overload remove compute verball table
		/// </summary>
		/// <param name="computevtable"></param>
		public bool RemoveComputeVerbalTable(CompuVerbalTab computevtable)
		{
			return mCompuVerbalTables.Remove(computevtable.Name);
		}

		/// <summary>
		/// Overload remove compute verbal table and retrieve results
		/// </summary>
		/// <param name="name"></param>
		/// <param name="computevtable"></param>
		public bool RemoveComputeVerbalTable(string name, out CompuVerbalTab computevtable)
		{
			if(mCompuVerbalTables.TryGetValue(name, out computevtable))
			{
				return RemoveComputeVerbalTable(name);
			}
			return false;
		}

		/// <summary>
		/// Remove compute verbal table from dictionary
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public bool RemoveComputeVerbalTable(string name)
		{
			return mCompuVerbalTables.Remove(name);
		}

		/// <summary>
		/// Add specified function to dictionary
		/// </summary>
		/// <param name="function"></param>
		public void AddFunction(Function function)
		{
			if (!mFunctions.ContainsKey(function.Name))
			{
				mFunctions.Add(function.Name, function);
			}
		}

		/// <summary>
		/// Overload remove function from dictionary
		/// </summary>
		/// <param name="function"></param>
		public bool RemoveFunction(Function function)
		{
			return mFunctions.Remove(function.Name);
		}

		/// <summary>
		/// Remove function and retrieve results
		/// </summary>
		/// <param name="name"></param>
		/// <param name="function"></param>
		public bool RemoveFunction(string name, out Function function)
		{
			if (mFunctions.TryGetValue(name, out function))
			{
				return RemoveFunction(name);
			}
			return false;
		}

		/// <summary>
		/// Remove function from dictionary
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public bool RemoveFunction(string name)
		{
			return mFunctions.Remove(name);
		}

		/// <summary>
		/// Add specified record layout to dictionary
		/// </summary>
		/// <param name="recordlayout"></param>
		public void AddRecordLayout(RecordLayout recordlayout)
		{
			if (!mRecordLayouts.ContainsKey(recordlayout.Name))
			{
				mRecordLayouts.Add(recordlayout.Name, recordlayout);
			}
		}

		/// <summary>
		/// Overlaod to remove record layout 
		/// </summary>
		/// <param name="recordlayout"></param>
		public bool RemoveRecordLayout(RecordLayout recordlayout)
		{
			return mRecordLayouts.Remove(recordlayout.Name);
		}

		/// <summary>
		/// Overload to remove record layout and retrieve results
		/// </summary>
		/// <param name="name"></param>
		/// <param name="recordlayout"></param>
		public bool RemoveRecordLayout(string name, out RecordLayout recordlayout)
		{
			if (mRecordLayouts.TryGetValue(name, out recordlayout))
			{
				return RemoveRecordLayout(name);
			}
			return false;
		}

		/// <summary>
		/// Remove record layouts from dictionary
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public bool RemoveRecordLayout(string name)
		{
			return mRecordLayouts.Remove(name);
		}

		/// <summary>
		/// Add axis points to dictionary
		/// </summary>
		/// <param name="points"></param>
		public void AddAxisPoint(AxisPoints points)
		{
			// Unlike the other Add methods, a null entry is ignored instead of throwing.
			if (points != null)
			{
				if (!mAxisPoints.ContainsKey(points.Name))
				{
					mAxisPoints.Add(points.Name, points);
				}
			}
		}

		/// <summary>
		/// Remove axis points from list
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public bool RemoveAxisPoint(string name)
		{
			// A null or blank name returns false instead of throwing.
			if (!string.IsNullOrWhiteSpace(name))
			{
				if (mAxisPoints.ContainsKey(name))
				{
					return mAxisPoints.Remove(name);
				}
			}
			return false;
		}

		/// <summary>
		/// Remove axis points from list
		/// </summary>
		/// <param name="points"></param>
		/// <returns></returns>
		public bool RemoveAxisPoint(AxisPoints points)
		{
			if (points != null)
			{
				if (mAxisPoints.ContainsKey(points.Name))
				{
					return mAxisPoints.Remove(points.Name);
				}
			}
			return false;
		}

		/// <summary>
		/// Resolves conversion method for all loaded variables
		/// </summary>
		public bool ResolveComputeMethods(out string error)
		{
			// Any failure, including a null ModParameters or a conversion type that is not
			// supported, becomes a false result with the exception message in error, so nothing is
			// thrown to the caller. Resolution stops at the first failure. Variables handled
			// before it stay resolved and those after it are left as they were. Measurements are
			// done first, then characteristics, then axis points.
			try
			{
				error = null;

				//Loop through all measurements
				foreach (var measurement in this.Measurements.Values)
				{
					//Resolve compute method reference
					if (!string.IsNullOrWhiteSpace(measurement.Conversion))
					{
						CompuMethod cm;
						//Attempt to find compute method
						if (this.ComputeMethods.TryGetValue(measurement.Conversion, out cm))
						{
							switch (cm.ConversionType)
							{
								case CONVERSION_TYPE.RAT_FUNC:
									if (cm.Coefficients != null)
									{
										measurement.ResolveComputeMethod(cm.Coefficients);
										measurement.Format = cm.Format;
									}
									else
									{
										throw new Exception(string.Format("Compute method '{0}' referenced by measurement '{1}' is missing coefficients!",
											cm.Name, measurement.Name));
									}
									// continue goes straight to the next measurement. Measurements
									// therefore get no memory segment remapping, unlike
									// characteristics and axis points below.
									continue;
								case CONVERSION_TYPE.TAB_VERB:
									if (!string.IsNullOrWhiteSpace(cm.CompuTabReference))
									{
										CompuVerbalTab cvt;
										if (this.ComputeVerbalTables.TryGetValue(cm.CompuTabReference, out cvt))
										{
											measurement.ResolveComputeMethod(cvt);
											measurement.Format = cm.Format;
										}
										else
										{
											throw new Exception(string.Format("Compute method '{0}' referenced by measurement '{1}' is missing referenced verbal table '{2}'!",
												cm.Name, measurement.Name, cm.CompuTabReference));
										}
									}
									else
									{
										throw new Exception(string.Format("Compute method '{0}' referenced by measurement '{1}' is missing referenced verbal table '{2}'!",
											cm.Name, measurement.Name, cm.CompuTabReference));
									}
									continue;
								case CONVERSION_TYPE.TAB_NOINTP:
									if (!string.IsNullOrWhiteSpace(cm.CompuTabReference))
									{
										CompuTab cvt;
										if (this.ComputeTables.TryGetValue(cm.CompuTabReference, out cvt))
										{
											measurement.Format = cm.Format;
											// Format is assigned before the throw, so the
											// measurement keeps the method's format even though
											// resolution fails here.
											throw new NotSupportedException(string.Format("Conversion type of TAB_NOINTP is not supported as referenced by compute method {0}.",
												cm.Name));
										}
										else
										{
											throw new Exception(string.Format("Compute method '{0}' referenced by measurement '{1}' is missing referenced table '{2}'!",
												cm.Name, measurement.Name, cm.CompuTabReference));
										}
									}
									else
									{
										throw new Exception(string.Format("Compute method '{0}' referenced by measurement '{1}' is missing referenced table '{2}'!",
											cm.Name, measurement.Name, cm.CompuTabReference));
									}
								case CONVERSION_TYPE.TAB_INTP:
									if (!string.IsNullOrWhiteSpace(cm.CompuTabReference))
									{
										CompuTab cvt;
										if (this.ComputeTables.TryGetValue(cm.CompuTabReference, out cvt))
										{
											measurement.Format = cm.Format;
											throw new NotSupportedException(string.Format("Conversion type of TAB_INTP is not supported as referenced by compute method {0}.",
												cm.Name));
										}
										else
										{
											throw new Exception(string.Format("Compute method '{0}' referenced by measurement '{1}' is missing referenced table '{2}'!",
												cm.Name, measurement.Name, cm.CompuTabReference));
										}
									}
									else
									{
										throw new Exception(string.Format("Compute method '{0}' referenced by measurement '{1}' is missing referenced table '{2}'!",
											cm.Name, measurement.Name, cm.CompuTabReference));
									}
								case CONVERSION_TYPE.FORM:
									if (cm.Formula != null)
									{
										measurement.Format = cm.Format;
										throw new NotSupportedException(string.Format("Conversion type of FORM is not supported as referenced by compute method {0}.",
											cm.Name));
									}
									else
									{
										throw new Exception(string.Format("Compute method '{0}' referenced by measurement '{1}' is missing referenced table '{2}'!",
											cm.Name, measurement.Name, cm.CompuTabReference));
									}
								// Any other conversion type leaves the variable without a resolved
								// method and is not treated as an error.
								default:
									break;
							}
						}
						else if (!measurement.Conversion.Equals("NO_COMPU_METHOD"))
						{
							throw new Exception(string.Format("Could not find Compute method '{0}' is referenced by measurement '{1}'!",
								measurement.Conversion, measurement.Name));
						}
					}
					else
					{
						// An empty or whitespace conversion reference is an error, while the
						// literal NO_COMPU_METHOD is allowed through.
						throw new Exception(string.Format("Measurement '{0}' is missing conversion reference!",
							measurement.Name));
					}
				}

				//Loop through all characteristics
				foreach (var characterisitc in this.Characteristics.Values)
				{
					// The record layout is looked up before the conversion because both RAT_FUNC
					// and TAB_VERB resolution take it. A missing or empty deposit fails the whole
					// call, even for a characteristic with no conversion.
					RecordLayout rl;
					//lookup the record layout of the characteristic
					if (string.IsNullOrEmpty(characterisitc.Deposit) || !this.RecordLayouts.TryGetValue(characterisitc.Deposit, out rl))
					{
						throw new Exception(string.Format("Could not find record layout (deposit) method '{0}' referenced by characteristic '{1}'!",
							characterisitc.Deposit, characterisitc.Name));
					}

					if (!string.IsNullOrWhiteSpace(characterisitc.Conversion))
					{
						CompuMethod cm;
						//Attempt to find compute method
						if (this.ComputeMethods.TryGetValue(characterisitc.Conversion, out cm))
						{
							switch (cm.ConversionType)
							{
								case CONVERSION_TYPE.RAT_FUNC:
									if (cm.Coefficients != null)
									{
										characterisitc.Format = cm.Format;
										characterisitc.ResolveComputeMethod(cm.Coefficients, rl);
									}
									else
									{
										throw new Exception(string.Format("Compute method '{0}' referenced by characteristic '{1}' is missing coefficients!",
											cm.Name, characterisitc.Name));
									}
									// break rather than continue, so a resolved characteristic
									// goes on to the memory segment lookup below.
									break;
								case CONVERSION_TYPE.TAB_VERB:
									if (!string.IsNullOrWhiteSpace(cm.CompuTabReference))
									{
										CompuVerbalTab cvt;
										if (this.ComputeVerbalTables.TryGetValue(cm.CompuTabReference, out cvt))
										{
											characterisitc.Format = cm.Format;
											characterisitc.ResolveComputeMethod(cvt, rl);
										}
										else
										{
											throw new Exception(string.Format("Compute method '{0}' referenced by characteristic '{1}' is missing referenced verbal table '{2}'!",
												cm.Name, characterisitc.Name, cm.CompuTabReference));
										}
									}
									else
									{
										throw new Exception(string.Format("Compute method '{0}' referenced by characteristic '{1}' is missing referenced verbal table '{2}'!",
											cm.Name, characterisitc.Name, cm.CompuTabReference));
									}
									break;
								case CONVERSION_TYPE.TAB_NOINTP:
									if (!string.IsNullOrWhiteSpace(cm.CompuTabReference))
									{
										CompuTab cvt;
										if (this.ComputeTables.TryGetValue(cm.CompuTabReference, out cvt))
										{
											characterisitc.Format = cm.Format;
											throw new NotSupportedException(string.Format("Conversion type of TAB_NOINTP is not supported as referenced by compute method {0}.",
												cm.Name));
										}
										else
										{
											throw new Exception(string.Format("Compute method '{0}' referenced by characteristic '{1}' is missing referenced table '{2}'!",
												cm.Name, characterisitc.Name, cm.CompuTabReference));
										}
									}
									else
									{
										throw new Exception(string.Format("Compute method '{0}' referenced by characteristic '{1}' is missing referenced table '{2}'!",
											cm.Name, characterisitc.Name, cm.CompuTabReference));
									}
								case CONVERSION_TYPE.TAB_INTP:
									if (!string.IsNullOrWhiteSpace(cm.CompuTabReference))
									{
										CompuTab cvt;
										if (this.ComputeTables.TryGetValue(cm.CompuTabReference, out cvt))
										{
											characterisitc.Format = cm.Format;
											throw new NotSupportedException(string.Format("Conversion type of TAB_INTP is not supported as referenced by compute method {0}.",
												cm.Name));
										}
										else
										{
											throw new Exception(string.Format("Compute method '{0}' referenced by characteristic '{1}' is missing referenced table '{2}'!",
												cm.Name, characterisitc.Name, cm.CompuTabReference));
										}
									}
									else
									{
										throw new Exception(string.Format("Compute method '{0}' referenced by characteristic '{1}' is missing referenced table '{2}'!",
											cm.Name, characterisitc.Name, cm.CompuTabReference));
									}
								case CONVERSION_TYPE.FORM:
									if (cm.Formula != null)
									{
										characterisitc.Format = cm.Format;
										throw new NotSupportedException(string.Format("Conversion type of FORM is not supported as referenced by compute method {0}.",
											cm.Name));
									}
									else
									{
										throw new Exception(string.Format("Compute method '{0}' referenced by characteristic '{1}' is missing referenced table '{2}'!",
											cm.Name, characterisitc.Name, cm.CompuTabReference));
									}
								// As with measurements, other conversion types go on to the
								// segment lookup without a resolved method.
								default:
									break;
							}
						}
						else if (!characterisitc.Conversion.Equals("NO_COMPU_METHOD"))
						{
							throw new Exception(string.Format("Could not find Compute method '{0}' referenced by characteristic '{1}'!",
								characterisitc.Conversion, characterisitc.Name));
						}

						//Resolve memory segment
						if (this.ModParameters.HasMemorySegments)
						{
							// ModParameters must be set before this runs, because a null value
							// throws here and comes back as an error result. A characteristic with
							// no address is looked up at address 0 through GetValueOrDefault. If
							// no segment remaps the address, the characteristic keeps its address
							// and no error is raised.
							int index;
							//Lookup the memory segment the address is referenced by
							var target = characterisitc.ECUAddress.GetValueOrDefault();
							foreach (var segment in this.mModPar.MemorySegments)
							{
								if (segment.HasSegment)
								{
									if (segment.Segment.RemapToOnlineAddress(target, out index))
									{
										//Resize the variable data
										characterisitc.RemapAddress(index);
										// The loop stops at the first segment that accepts the
										// address, so where segments overlap the earlier one in
										// MemorySegments wins.
										break;
									}
								}
							}
						}
					}
					else
					{
						throw new Exception(string.Format("Characteristic '{0}' is missing conversion reference!",
							characterisitc.Name));
					}
				}

				//Loop through all axis points (characteristic curves/maps) 
				foreach (var charcurve in this.AxisPoints.Values)
				{
					// Axis points find their layout through RecordLayoutReference, not through
					// Deposit as characteristics do.
					RecordLayout rl;
					//lookup the record layout of the characteristic
					if (string.IsNullOrWhiteSpace(charcurve.RecordLayoutReference) || !this.RecordLayouts.TryGetValue(charcurve.RecordLayoutReference, out rl))
					{
						throw new Exception(string.Format("Could not find record layout (deposit) method '{0}' referenced by axis point '{1}'!",
							charcurve.Deposit, charcurve.Name));
					}

					if (!string.IsNullOrWhiteSpace(charcurve.Conversion))
					{
						CompuMethod cm;
						//Attempt to find compute method
						if (this.ComputeMethods.TryGetValue(charcurve.Conversion, out cm))
						{
							switch (cm.ConversionType)
							{
								case CONVERSION_TYPE.RAT_FUNC:
									if (cm.Coefficients != null)
									{
										charcurve.Format = cm.Format;
										charcurve.ResolveComputeMethod(cm.Coefficients, rl);
									}
									else
									{
										throw new Exception(string.Format("Compute method '{0}' referenced by axis point '{1}' is missing coefficients!",
											cm.Name, charcurve.Name));
									}
									break;
								case CONVERSION_TYPE.TAB_VERB:
									if (!string.IsNullOrWhiteSpace(cm.CompuTabReference))
									{
										CompuVerbalTab cvt;
										if (this.ComputeVerbalTables.TryGetValue(cm.CompuTabReference, out cvt))
										{
											charcurve.Format = cm.Format;
											charcurve.ResolveComputeMethod(cvt, rl);
										}
										else
										{
											throw new Exception(string.Format("Compute method '{0}' referenced by axis point '{1}' is missing referenced verbal table '{2}'!",
												cm.Name, charcurve.Name, cm.CompuTabReference));
										}
									}
									else
									{
										throw new Exception(string.Format("Compute method '{0}' referenced by axis point '{1}' is missing referenced verbal table '{2}'!",
											cm.Name, charcurve.Name, cm.CompuTabReference));
									}
									break;
								case CONVERSION_TYPE.TAB_NOINTP:
									if (!string.IsNullOrWhiteSpace(cm.CompuTabReference))
									{
										CompuTab cvt;
										if (this.ComputeTables.TryGetValue(cm.CompuTabReference, out cvt))
										{
											charcurve.Format = cm.Format;
											throw new NotSupportedException(string.Format("Conversion type of TAB_NOINTP is not supported as referenced by compute method {0}.",
												cm.Name));
										}
										else
										{
											throw new Exception(string.Format("Compute method '{0}' referenced by axis point '{1}' is missing referenced table '{2}'!",
												cm.Name, charcurve.Name, cm.CompuTabReference));
										}
									}
									else
									{
										throw new Exception(string.Format("Compute method '{0}' referenced by axis point '{1}' is missing referenced table '{2}'!",
											cm.Name, charcurve.Name, cm.CompuTabReference));
									}
								case CONVERSION_TYPE.TAB_INTP:
									if (!string.IsNullOrWhiteSpace(cm.CompuTabReference))
									{
										CompuTab cvt;
										if (this.ComputeTables.TryGetValue(cm.CompuTabReference, out cvt))
										{
											charcurve.Format = cm.Format;
											throw new NotSupportedException(string.Format("Conversion type of TAB_INTP is not supported as referenced by compute method {0}.",
												cm.Name));
										}
										else
										{
											throw new Exception(string.Format("Compute method '{0}' referenced by axis point '{1}' is missing referenced table '{2}'!",
												cm.Name, charcurve.Name, cm.CompuTabReference));
										}
									}
									else
									{
										throw new Exception(string.Format("Compute method '{0}' referenced by axis point '{1}' is missing referenced table '{2}'!",
											cm.Name, charcurve.Name, cm.CompuTabReference));
									}
								case CONVERSION_TYPE.FORM:
									if (cm.Formula != null)
									{
										charcurve.Format = cm.Format;
										throw new NotSupportedException(string.Format("Conversion type of FORM is not supported as referenced by compute method {0}.",
											cm.Name));
									}
									else
									{
										throw new Exception(string.Format("Compute method '{0}' referenced by axis point '{1}' is missing referenced table '{2}'!",
											cm.Name, charcurve.Name, cm.CompuTabReference));
									}
								default:
									break;
							}
						}
						else if (!charcurve.Conversion.Equals("NO_COMPU_METHOD"))
						{
							throw new Exception(string.Format("Could not find Compute method '{0}' referenced by axis point '{1}'!",
								charcurve.Conversion, charcurve.Name));
						}

						//Resolve memory segment
						if (this.ModParameters.HasMemorySegments)
						{
							// Same segment rule as for characteristics: the first segment that
							// remaps the address wins, and a null address is looked up as 0.
							int index;
							//Lookup the memory segment the address is referenced by
							var target = charcurve.ECUAddress.GetValueOrDefault();
							foreach (var segment in this.mModPar.MemorySegments)
							{
								if (segment.HasSegment)
								{
									if (segment.Segment.RemapToOnlineAddress(target, out index))
									{
										//Resize the variable data
										charcurve.RemapAddress(index);
										break;
									}
								}
							}
						}
					}
					else
					{
						throw new Exception(string.Format("Axis Point '{0}' is missing conversion reference!",
							charcurve.Name));
					}
				}

				return true;
			}
			catch (Exception ex)
			{
				error = ex.Message;
				return false;
			}
		}

		/// <summary>
		/// Add xcp on can instance
		/// </summary>
		/// <param name="instance"></param>
		public void AddXCPOnCAN(XCPOnCAN instance)
		{
			// No duplicate or null check: every call appends, and GetObjectData writes the list as
			// it stands.
			mCANInstances.Add(instance);
		}

		/// <summary>
		/// Add xcp on ip instance
		/// </summary>
		/// <param name="instance"></param>
		public void AddXCPOnTcpIp(XCPOnTcpIp instance)
		{
			// Same as AddXCPOnCAN: entries are appended in call order with no checks.
			mTcpIpInstances.Add(instance);
		}
		
		/// <summary>
		/// Retreieves the specified variable by name
		/// </summary>
		/// <param name="name"></param>
		/// <param name="variable"></param>
		/// <returns></returns>
		public bool TryGetXCPVariable(string name, out IXCPVariable variable)
		{
			//Acquire the measurement variable
			Measurement measurement;
			// Lookup order is measurements, then characteristics, then axis points, so a name
			// present in more than one collection resolves to the earlier one.
			if (mMeasurements.TryGetValue(name, out measurement))
			{
				variable = measurement;
				return true;
			}

			//Acquire the parameter variable
			Characteristic characteristic;
			if (mCharacteristics.TryGetValue(name, out characteristic))
			{
				variable = characteristic;
				return true;
			}

			//Acquire the paramter layout
			AxisPoints apt;
			if (mAxisPoints.TryGetValue(name, out apt))
			{
				variable = apt;
				return true;
			}

			// On a miss the caller gets null, not a placeholder variable.
			variable = null;
			return false;
		}

		/// <summary>
		/// Converts the specified value from a conversion type
		/// </summary>
		/// <param name="coeff"></param>
		/// <param name="value"></param>
		/// <param name="result"></param>
		/// <returns></returns>
		public static bool ConvertFromCoefficients(Coefficients coeff, double value, out double result)
		{
			// Inverts the forms used by ConvertBackFromCoefficients. Numerator-only: raw = B·x +
			// C, so x = (raw − C) / B, and with B = 2, C = 1 a raw 7 gives 3. Gain-offset: raw =
			// (B·x + C) / (E·x + F) solved for x gives (C − F·raw) / (E·raw − B). A zero divisor
			// yields infinity or NaN under double arithmetic rather than an exception.
			if (coeff.IsLinearNumeratorOnly)
			{
				result = (value - coeff.C) / coeff.B;
			}
			else if (coeff.IsLinearGainOffsetOnly)
			{
				result = (coeff.C - ((coeff.F * value))) / ((coeff.E * value) - coeff.B);
			}
			else
			{
				result = double.NaN;
			}
			return true;
		}

		/// <summary>
		/// Translates the value given based off the specified verbal table
		/// </summary>
		/// <param name="table"></param>
		/// <param name="value"></param>
		/// <param name="result"></param>
		/// <returns></returns>
		public static bool ConvertFromVerbalTable(CompuVerbalTab table, int value, out KeyValuePair<int, string> result)
		{
			// The first pair whose key equals value wins. On a miss, the table default is returned
			// under key -1 to mark that it came from no pair. With no default, the result is false
			// and a pair of 0 and null.
			foreach(var valuepair in table.ValuePairs)
			{
				if(valuepair.Key == value)
				{
					result = new KeyValuePair<int, string>(value, valuepair.Value);
					return true;
				}
			}
			if(table.HasDefaultValue)
			{
				result = new KeyValuePair<int, string>(-1, table.DefaultValue);
				return true;
			}
			else
			{
				result = new KeyValuePair<int, string>();
				return false;
			}
		}

		public static bool ConvertFromTable(CompuTab table, double value, out double result)
		{
			//Attempt to locate converted value from non-interpolated table 
			if(table.ConversionType == CONVERSION_TYPE.TAB_NOINTP)
			{
				for (int i = 1; i < table.NumberOfValuePairs; i++)
				{
					//Check to see if the search value is within the bounds of a single defined axis-point
					if (value >= table.InValues[i - 1] && value < table.InValues[i])
					{
						result = table.OutValues[i - 1];
						return true;
					}
					//Check the same bounds for a descending axis
					if (value <= table.InValues[i - 1] && value > table.InValues[i])
					{
						result = table.OutValues[i - 1];
						return true;
					}
				}

				//Check to see if the first and last X-axis values match the values searched for
				if(value == table.InValues.First())
				{
					result = table.OutValues.First();
					return true;
				}
				if (value == table.InValues.Last())
				{
					result = table.OutValues.Last();
					return true;
				}
			}
			//Attempt to convert a value based off a linearly interpolated table
			else
			{
				for (int i = 1; i < table.NumberOfValuePairs; i++)
				{
					if (value >= table.InValues[i - 1] && value < table.InValues[i])
					{
						result = LinearInterpolate(value, table.InValues[i - 1], table.InValues[i],
							table.OutValues[i - 1], table.OutValues[i]);
						return true;
					}
					//Check the same bounds for a descending axis
					if (value <= table.InValues[i - 1] && value > table.InValues[i])
					{
						result = LinearInterpolate(value, table.InValues[i - 1], table.InValues[i],
							table.OutValues[i - 1], table.OutValues[i]);
						return true;
					}
				}

				//Check to see if the first and last X-axis values match the values searched for
				if (value == table.InValues.First())
				{
					result = table.OutValues.First();
					return true;
				}
				if (value == table.InValues.Last())
				{
					result = table.OutValues.Last();
					return true;
				}

			}
			
			//Result was not resolved
			result = double.NaN;
			return false;
		}

		/// <summary>
		/// Resolves identifier from the specified value
		/// </summary>
		/// <param name="formula"></param>
		/// <param name="value"></param>
		/// <param name="result"></param>
		/// <returns></returns>
		public static bool ConvertFromFormula(Formula formula, double value, out double result)
		{
			throw new NotImplementedException("Formula conversion currently is not implemented!");
		}

		/// <summary>
		/// Example of linear interpolation
		/// </summary>
		/// <param name="value"></param>
		/// <param name="x0"></param>
		/// <param name="x1"></param>
		/// <param name="y0"></param>
		/// <param name="y1"></param>
		/// <returns></returns>
		private static double LinearInterpolate(double value, double x0, double x1, double y0, double y1)
		{
			// Straight line through (x0, y0) and (x1, y1). With x0 = 0, x1 = 10, y0 = 100, y1 =
			// 200 and value 4 the result is 140. A value outside x0..x1 is extrapolated. Equal x0
			// and x1 divide by zero and give infinity or NaN.
			return y0 + (((value - x0) * (y1 - y0)) / (x1 - x0));
		}

		/// <summary>
		/// Converts measurment value back to stream of bytes
		///		y = A x^2 + B x + C
		///		---------------------
		///		D x^2 + E x + F
		/// </summary>
		/// <param name="coeff"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		public static bool ConvertBackFromCoefficients(Coefficients coeff, DATATYPE datatype, double value, out byte[] result, bool littleEndian = true)
		{
			// Turns a physical value into raw bytes. The raw number is (A·x² + B·x + C) / (D·x² +
			// E·x + F), and the two flags select the shorter forms. Numerator-only with B = 2, C =
			// 1 and x = 3 gives 7. Any exception from GetBytesFromValue gives false with a null
			// result. That includes a zero denominator, whose NaN or infinity cannot become an
			// integer datatype.
			try
			{
				//Numerator-only
				if (coeff.IsLinearNumeratorOnly)
				{
					return GetBytesFromValue((double)((coeff.B * value) + coeff.C), datatype, out result, littleEndian);
				}
				//Gain-offset-only
				else if (coeff.IsLinearGainOffsetOnly)
				{
					return GetBytesFromValue((double)(((coeff.B * value) + coeff.C) / ((coeff.E * value) + coeff.F)), datatype, out result, littleEndian);
				}
				//Polynominal
				else
				{
					return GetBytesFromValue((double)(((coeff.A * Math.Pow(value, 2)) + (coeff.B * value) + coeff.C) / ((coeff.D * Math.Pow(value, 2)) + (coeff.E * value) + coeff.F)), datatype, out result, littleEndian);
				}
			}
			catch
			{
				result = null;
				return false;
			}
		}

		/// <summary>
		/// Convert rounds to the nearest integer with ties to even, so 2.5 becomes 2 and 3.5
		/// becomes 4. A value outside an integer datatype's range, or NaN, throws
		/// OverflowException, and unlike ConvertBackFromCoefficients this method does not catch it.
		/// Any datatype not listed is written as an 8-byte double. littleEndian is the byte order
		/// wanted in the result, and bytes are reversed only when it differs from the host order.
		/// </summary>
		public static bool GetBytesFromValue(double value, DATATYPE datatype, out byte[] data, bool littleEndian = true)
		{
			//Do not perform byte swapping if littleEndian format is specified and littleEndian is supported
			if ((littleEndian && BitConverter.IsLittleEndian) ||
			//Do not perform byte swapping if bigEndian format is specified and bigEndian is supported
				(!littleEndian && !BitConverter.IsLittleEndian))
			{
				switch (datatype)
				{
					case DATATYPE.SBYTE:
						// The signed value is cast to its two's complement byte, so -1 is written
						// as 0xFF.
						data = new byte[] { (byte)Convert.ToSByte(value) };
						break;
					case DATATYPE.UBYTE:
						data = new byte[] { Convert.ToByte(value) };
						break;
					case DATATYPE.SWORD:
						data = BitConverter.GetBytes(Convert.ToInt16(value));
						break;
					case DATATYPE.UWORD:
						data = BitConverter.GetBytes(Convert.ToUInt16(value));
						break;
					case DATATYPE.SLONG:
						data = BitConverter.GetBytes(Convert.ToInt32(value));
						break;
					case DATATYPE.ULONG:
						data = BitConverter.GetBytes(Convert.ToUInt32(value));
						break;
					case DATATYPE.FLOAT32_IEEE:
						data = BitConverter.GetBytes(Convert.ToSingle(value));
						break;
					default:
						data = BitConverter.GetBytes(value);
						break;
				}
			}
			//Reverse ordering of bytes
			else
			{
				switch (datatype)
				{
					// One-byte types have no order to swap, so both branches match here.
					case DATATYPE.SBYTE:
						data = new byte[] { (byte)Convert.ToSByte(value) };
						break;
					case DATATYPE.UBYTE:
						data = new byte[] { Convert.ToByte(value) };
						break;
					case DATATYPE.SWORD:
						data = BitConverter.GetBytes(Convert.ToInt16(value)).Reverse().ToArray();
						break;
					case DATATYPE.UWORD:
						data = BitConverter.GetBytes(Convert.ToUInt16(value)).Reverse().ToArray();
						break;
					case DATATYPE.SLONG:
						data = BitConverter.GetBytes(Convert.ToInt32(value)).Reverse().ToArray();
						break;
					case DATATYPE.ULONG:
						data = BitConverter.GetBytes(Convert.ToUInt32(value)).Reverse().ToArray();
						break;
					case DATATYPE.FLOAT32_IEEE:
						data = BitConverter.GetBytes(Convert.ToSingle(value)).Reverse().ToArray();
						break;
					default:
						data = BitConverter.GetBytes(value).Reverse().ToArray();
						break;
				}
			}
			return data != null;
		}

		/// <summary>
		/// Implementation of interface function to report property changes to listeners
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Update property is an overload for easily updating property names 
		/// </summary>
		/// <param name="propertyName"></param>
		private void UpdateProperty(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		//Clean-up all managed resources associated with this object
		public void Dispose()
		{
			// Collections are cleared rather than set to null, so the properties keep working
			// after disposal.
			mMeasurements.Clear();
			mCharacteristics.Clear();
			mCompuMethods.Clear();
			mCompuTables.Clear();
			mFunctions.Clear();
			mRecordLayouts.Clear();
			mAxisPoints.Clear();
			mCANInstances.Clear();
			mTcpIpInstances.Clear();
			mXCPCommon = null;
		}
	}
}
