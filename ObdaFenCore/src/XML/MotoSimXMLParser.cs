/*
 * Reads a MotoSim XML file in one forward pass and collects model settings, CAN override
 * simulation messages and CAN log messages. MotoSimModelInfo is a mutable struct that the parser
 * fills field by field. Missing or unparsable attributes leave the defaults in place, and an
 * unusable element is skipped. Any unknown element name, or any exception, aborts the whole parse.
 * The caller then gets null lists, an empty info, the exception message and false.
 */
using ObdaFen.Core.Messages;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System;
using ObdaFen.Common.Enumerations;
using System.Globalization;

namespace ObdaFen.Core.XML
{
	//Convenience struct that stores information and properties that may be
	//present in a valid MotoSim XML file
	public struct MotoSimModelInfo
	{
		private string mModelName;		//Model Name
		private string mModelSource;	//Model Working Directory
		private string mFileSource;		//Directory of file
		private int? mForegroundStackSize;
		private int? mBackgroundStackSize;
		private int? mInterruptStackSize;
		private int? mHeapSize;
		
		private List<string> mViewTags;

		private int? mMotoSimIdentifier;
		public int? MotoSimIdentifier	//MotoSim System Identifier
		{ get { return mMotoSimIdentifier; } set { mMotoSimIdentifier = value; } }

		//Get the name of the model
		public string ModelName
		{ get { return mModelName; } set { mModelName = value; } }	//Set the name of the model

		//Get the model working directory
		public string ModelSource
		{ get { return mModelSource; } set { mModelSource = value; } }	//Set the model working directory
		
		public string FileReference
		{ get { return mFileSource; } set { mFileSource = value; } }
		
		/// <summary>
		/// Creates the list on first read. Because this is a struct, the new list is kept only by
		/// the instance the getter runs on; reading it through a copy returns a fresh empty list
		/// each time until the list exists.
		/// </summary>
		public List<string> ViewTags 
		{ get 
		{
			if (mViewTags == null) { mViewTags = new List<string>(); }
			return mViewTags; 
		}}

		/// <summary>
		/// Null means the Memory element did not give a valid non-negative value.
		/// </summary>
		public int? ForegroundStackSize
		{ get { return mForegroundStackSize; } set { mForegroundStackSize = value; } }

		public int? BackgroundStackSize
		{ get { return mBackgroundStackSize; } set { mBackgroundStackSize = value; } }

		public int? InterruptStackSize
		{ get { return mInterruptStackSize; } set { mInterruptStackSize = value; } }

		public int? HeapSize
		{ get { return mHeapSize; } set { mHeapSize = value; } }


		public bool HasForegroundStackSize { get { return ForegroundStackSize != null; } }
		public bool HasBackgroundStackSize { get { return BackgroundStackSize != null; } }
		public bool HasInterruptStackSize { get { return InterruptStackSize != null; } }
		public bool HasHeapSize { get { return HeapSize != null; } }
	}

	public abstract class MotoSimXMLParser
	{
		/// <summary>
		/// Returns true with all outputs filled only if every element in the file was recognised.
		/// </summary>
		public static bool ParseMotoSimXML(string xmlFilePath, out string error, out List<MotoSimSimulationMessage> simMsgs, out List<MotoSimLogMessage> logMsgs, out MotoSimModelInfo info)
		{
			MotoSimSimulationMessage simMsg;
			try
			{
				error = null;
				
				double doubleVal; //Double value for parsing
				int intVal; //Integer value for parsing
				
				simMsgs = new List<MotoSimSimulationMessage>();
				logMsgs = new List<MotoSimLogMessage>();
				info = new MotoSimModelInfo();
				
				// Turns a missing file into an exception so the catch below reports "File was not
				// found!" through error.
				if (!File.Exists(xmlFilePath))
					throw new FileNotFoundException("File was not found!", xmlFilePath);

				// XmlResolver is null, so external resources referenced by the document are not
				// resolved; the using disposes the reader when the loop ends or throws.
				using (XmlTextReader reader = new XmlTextReader(xmlFilePath) { XmlResolver = null })
				while (reader.Read())
				{
					// Only start elements are examined; end tags, text and comments pass through
					// untouched.
					if (reader.NodeType == XmlNodeType.Element)
					{
						if (reader.Name.Equals("MotoSim"))
						{
							info.FileReference = xmlFilePath;
							// MoveToAttribute returns whether the attribute exists, while
							// GetAttribute reads by name whatever the reader's position.
							if (reader.MoveToAttribute("Model"))
							{
								info.ModelName = reader.GetAttribute("Model");
							}

							if (reader.MoveToAttribute("WorkingDirectory"))
							{
								info.ModelSource = reader.GetAttribute("WorkingDirectory");
							}
							
							//Process MotoSim system identifier
							if (reader.MoveToAttribute("MotoSimIdentifier")
								&& Int32.TryParse(reader.GetAttribute("MotoSimIdentifier"), out intVal))
							{
								info.MotoSimIdentifier = intVal;
							}
						}
						//These elements should only be active in MotoSim Editor
						else if (reader.Name.Equals("MotoSimOverride"))
						{
							// An override needs Port, which must be exactly "CAN", and an
							// Identifier that parses; otherwise nothing is added.
							if (reader.MoveToAttribute("Port"))
							{
								simMsg = null;
								if (reader.MoveToAttribute("Identifier") 
									&& Int32.TryParse(reader.GetAttribute("Identifier"), out intVal))
								{
									//Parse 'Name'->Display Name
									string displayName;
									// Without a Name the identifier text is shown, for example 42
									// becomes "42".
									if (reader.MoveToAttribute("Name"))
										displayName = reader.GetAttribute("Name");
									else
										displayName = intVal.ToString();

									if (reader.GetAttribute("Port").Equals("CAN"))
									{
										simMsg = new MotoSimSimulationCANMessage(intVal, displayName, 5);
										// Invariant culture makes "1.5" parse the same on every
										// machine; the message is still added when Default is
										// missing.
										if (reader.MoveToAttribute("Default") 
											&& Double.TryParse(reader.GetAttribute("Default"), NumberStyles.Float, CultureInfo.InvariantCulture, out doubleVal))
										{
											simMsg.Default = doubleVal;
										}
										
										simMsgs.Add(simMsg);
									}
								}
							}
						}
						else if (reader.Name.Equals("MotoLog"))
						{
							// The -1 values mark unset fields; the check below rejects them, and
							// an identifier of 0 is rejected too.
							string name = "";
							int identifier = -1;
							int totalSendsPerSec = -1;
							MotoSimMessagePort port = MotoSimMessagePort.CAN;

							if (reader.MoveToAttribute("Name"))
							{
								name = reader.GetAttribute("Name");
							}

							if (reader.MoveToAttribute("Identifier") 
								&& Int32.TryParse(reader.GetAttribute("Identifier"), out intVal))
							{
								identifier = intVal;
							}

							if (reader.MoveToAttribute("Interval") 
								&& Int32.TryParse(reader.GetAttribute("Interval"), out intVal)
								&& intVal > 0 && intVal <= 1000)
							{
								// Integer division: Interval 300 gives 1000 / 300 = 3, Interval
								// 1000 gives 1, and Interval 1 gives 1000.
								totalSendsPerSec = 1000 / intVal;
							}

							if (reader.MoveToAttribute("Port"))
							{
								// If parsing fails, port becomes the enum's zero value, not the
								// CAN set above; numeric text is also accepted.
								Enum.TryParse<MotoSimMessagePort>(reader.GetAttribute("Port"), out port);
							}

							if (!string.IsNullOrWhiteSpace(name) 
								&& identifier > 0 
								&& totalSendsPerSec > 0)
							{
								// Ports other than CAN are dropped without an error.
								switch (port)
								{
									case MotoSimMessagePort.CAN:
										{
											// A plain MotoLog uses the same constructor as
											// MotoLogVector, with a vector size of 1.
											logMsgs.Add(new MotoSimOnCANLogMessage(identifier, name, 1, totalSendsPerSec));
										}
										break;
									default:
										break;
								}
							}
						}
						else if (reader.Name.Equals("MotoLogVector"))
						{
							string name = "";
							int identifier = -1;
							int vectorSize = -1;
							int totalSendsPerSec = -1;

							MotoSimMessagePort port = MotoSimMessagePort.CAN;

							if (reader.MoveToAttribute("Name"))
							{
								name = reader.GetAttribute("Name");
							}

							if (reader.MoveToAttribute("Identifier") 
								&& Int32.TryParse(reader.GetAttribute("Identifier"), out intVal))
							{
								identifier = intVal;
							}


							// Unlike MotoLog, the rate is taken directly from SendCount and
							// limited to 1 to 10.
							if (reader.MoveToAttribute("SendCount")
								&& Int32.TryParse(reader.GetAttribute("SendCount"), out intVal)
								&& intVal > 0 && intVal <= 10)
							{
								totalSendsPerSec = intVal;
							}

							if (reader.MoveToAttribute("VectorSize")
								&& Int32.TryParse(reader.GetAttribute("VectorSize"), out intVal)
								&& intVal > 0)
							{
								vectorSize = intVal;
							}

							if (reader.MoveToAttribute("Port"))
							{
								Enum.TryParse<MotoSimMessagePort>(reader.GetAttribute("Port"), out port);
							}

							if (!string.IsNullOrWhiteSpace(name)
								&& identifier > 0 
								&& totalSendsPerSec > 0
								&& vectorSize > 0)
							{
								switch (port)
								{
									case MotoSimMessagePort.CAN:
										{
											logMsgs.Add(new MotoSimOnCANLogMessage(identifier, name, vectorSize, totalSendsPerSec));
										}
										break;
									default:
										break;
								}
							}
						}
						else if (reader.Name.Equals("Memory"))
						{
							// After MoveToAttribute, reader.Value holds that attribute's text;
							// negative values are ignored, while 0 is kept.
							if (reader.MoveToAttribute("ForegroundStackSize")
								&& Int32.TryParse(reader.Value, out intVal)
								&& intVal >= 0)
							{
								info.ForegroundStackSize = intVal;
							}
							if (reader.MoveToAttribute("BackgroundStackSize")
								&& Int32.TryParse(reader.Value, out intVal)
								&& intVal >= 0)
							{
								info.BackgroundStackSize = intVal;
							}
							if (reader.MoveToAttribute("InterruptStackSize")
								&& Int32.TryParse(reader.Value, out intVal)
								&& intVal >= 0)
							{
								info.InterruptStackSize = intVal;
							}
							if (reader.MoveToAttribute("HeapSize")
								&& Int32.TryParse(reader.Value, out intVal)
								&& intVal >= 0)
							{
								info.HeapSize = intVal;
							}
						}
						else
						{
							// Because this is caught below, a single unknown element discards
							// everything parsed so far.
							throw new Exception(string.Format("Invalid File Format!  Unknown Element: {0}", reader.Name));
						}
					}
				}
				return true;
			}
			catch (Exception except)
			{
				error = except.Message;
				simMsgs = null;
				logMsgs = null;
				// Resets info so that a failed parse returns no partial model data.
				info = new MotoSimModelInfo();
				return false;
			}
		}
	}
}
