/*
 * Turns an A2L text file into an ASAPDatabase, and writes such databases to binary files and reads
 * them back. Parse reads the file line by line and matches each line to an ASAP2 keyword. It hands
 * the open reader to XCPHelper routines, which consume that keyword's block and fill either the
 * database or the ASAPDevice of the module currently open. After the last line it links function
 * paths and resolves conversion methods across all devices. The serialize and deserialize methods
 * share one BinaryFormatter format; the throwing pair reports to a BackgroundWorker, while the Try
 * pair returns false on failure.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using ObdaFen.Common.DiagService;
using ObdaFen.Common.IO;

namespace ObdaFen.Core.XCP
{
    /// <summary>
    /// Has only static members, and being abstract it cannot be instantiated.
    /// </summary>
    public abstract class A2LParser
    {
        /// <summary>
        /// One value for the whole process: each Parse resets it to a default text, and a failure
        /// other than cancellation overwrites it with the exception message.
        /// </summary>
        public static string ErrorDetails;

        /// <summary>
        /// Lets a serialized database be read back as the types it holds, and no other type.
        /// </summary>
        private static readonly KnownTypesSerializationBinder DatabaseBinder =
            new KnownTypesSerializationBinder(typeof(ASAPDatabase).Assembly, typeof(IfDataMeasurement).Assembly);
        /// <summary>
        /// Builds a new database for filename and returns it through database. Cancellation or a
        /// failed conversion-method resolution returns normally with database set to null and a
        /// message sent to the worker. A missing file or any other failure throws. Progress goes to
        /// the worker only when it is non-null and reports progress.
        /// </summary>
        public static void Parse(string filename, out ASAPDatabase database, ref BackgroundWorker worker)
        {
            // Reset before the file check, so a message from an earlier call does not survive into
            // this one.
            ErrorDetails = "Detailed Error Information N/A";
            if (!File.Exists(filename))
            {
                throw new FileNotFoundException("A2L file not found!", filename);
            }

            // Store progress percentage
            int progress = 0;
            // Last percentage sent. A new one is reported only when it rises, so each percentage
            // value goes out at most once.
            int prevProgress = 0;

            // Create a new database
            database = new ASAPDatabase(filename);

            // Stream for reading from an A2L file
            StreamReader reader = new StreamReader(filename, Encoding.UTF8);

            // Serves to access the current keyword
            ASAP2_KEYWORDS currentKeyword;

            // Serves to access the current line (empty by default)
            string currentLine = string.Empty;

            // Flag to signal next line read
            bool nextLineRead = false;

            // Serves to access the current line number
            long lineNumber = 0;

            // ASAPDevice serves to access the current ASAPDevice
            // when parsing its RES, CHARACTERISTICs, MEASUREMENTs...
            ASAPDevice device = null;

            // Everything from here on is inside the try, so the reader is closed in finally on
            // every exit path.
            try
            {
                // Each pass handles one line. A line is normally read and trimmed, but
                // ParseProject and ParseModule can set nextLineRead through their ref argument. In
                // that case they have already placed the next line in currentLine, and that line
                // is processed without a new read. The line counter grows on every pass, including
                // passes that reuse a line.
                while (!reader.EndOfStream)
                {
                    // Increase line number counter
                    lineNumber++;

                    // Check if cancellation is pending
                    XCPHelper.CheckCancellation(ref worker);

                    // Report progress
                    if (worker != null && worker.WorkerReportsProgress && reader.BaseStream.Length > 0)
                    {
                        // Percentage from the byte position of the underlying stream: position
                        // 5120 of 20480 bytes gives 25. StreamReader reads ahead in buffered
                        // blocks, so the position runs ahead of the parsed line and the value
                        // jumps in block-sized steps. The Length > 0 check keeps an empty file out
                        // of this division.
                        progress = (int)(reader.BaseStream.Position * 100d / reader.BaseStream.Length);
                        if (progress > prevProgress)
                        {
                            worker.ReportProgress(progress);
                            prevProgress = progress;
                        }
                    }

                    // Read next line if flag has not been set
                    currentLine = nextLineRead ? currentLine : reader.ReadLine().Trim();

                    // Set the flag back
                    nextLineRead = false;

                    // Ignore lines
                    if (XCPHelper.IgnoreLine(ref currentLine))
                    {
                        // Invalid lines have been ignored
                        continue;
                    }

                    // Check if line matches known keyword
                    if (XCPHelper.GetASAP2Keyword(ref currentLine, out currentKeyword))
                    {
                        // Match the keyword
                        switch (currentKeyword)
                        {
                            // Handled without a begin-tag check, unlike the block keywords below.
                            case ASAP2_KEYWORDS.ASAP2_VERSION:
                                {
                                    XCPHelper.ParseASAPVersion(currentLine, ref database);
                                } break;
                            case ASAP2_KEYWORDS.PROJECT:
                                {
                                    if (XCPHelper.IsBeginTag(ref currentLine))
                                    {
                                        // Writes project data straight into the database and may
                                        // leave the following line in currentLine with
                                        // nextLineRead set.
                                        XCPHelper.ParseProject(ref currentLine, ref nextLineRead, ref reader, ref database, ref worker);
                                    }
                                } break;
                            case ASAP2_KEYWORDS.MODULE:
                                {
                                    // A MODULE begin creates the current device and adds it to the
                                    // database at once, so the keywords that follow fill an object
                                    // the database already holds. AddASAPDevice refuses a name
                                    // that is already present, and its result is not checked here.
                                    // A MODULE line that is neither a begin nor an end tag is
                                    // ignored.
                                    if (XCPHelper.IsBeginTag(ref currentLine)) // Matched t_module
                                    {
                                        // Parse ASAPDevice
                                        XCPHelper.ParseModule(ref currentLine, ref nextLineRead, ref reader, out device, ref worker);

                                        // Add ASAPDevice to database
                                        database.AddASAPDevice(device);
                                    }
                                    else if (XCPHelper.IsEndTag(ref currentLine) && device != null) // Matched ASAPDevice end
                                    {
                                        // Make ASAPDevice null for next ASAP2_MODULE
                                        UpdateProgress(progress, "Module " + device.Name + " Done!", ref worker);
                                        // With device cleared, any device-level keyword after the
                                        // module end throws until the next MODULE begin.
                                        device = null;
                                    }
                                    else if (XCPHelper.IsEndTag(ref currentLine) && device == null)
                                    {
                                        // An end tag with no open module is treated as a
                                        // structural error and leaves Parse through the general
                                        // catch.
                                        throw new XCPException("Invalid ASAP Device - no begin tag!", ASAP2_KEYWORDS.MODULE, "Parse");
                                    }
                                } break;
                            case ASAP2_KEYWORDS.MOD_COMMON:
                                {
                                    // Every device-level keyword below needs an open module; these
                                    // checks differ only in the keyword given to XCPException.
                                    if (device == null)
                                    {
                                        throw new XCPException("Invalid ASAP Device!", ASAP2_KEYWORDS.MOD_COMMON, "Parse");
                                    }

                                    if (XCPHelper.IsBeginTag(ref currentLine))
                                    {
                                        ModCom modcom;
                                        XCPHelper.ParseModCommon(currentLine, ref reader, out modcom, ref worker);
                                        // Replaces any ModCommon the device already had.
                                        device.ModCommon = modcom;
                                    }
                                } break;
                            case ASAP2_KEYWORDS.MEASUREMENT:
                                {
                                    if (device == null)
                                    {
                                        throw new XCPException("Invalid ASAP Device!", ASAP2_KEYWORDS.MEASUREMENT, "Parse");
                                    }

                                    if (XCPHelper.IsBeginTag(ref currentLine) == true) // Matched t_measurement
                                    {
                                        XCPHelper.ParseMeasurement(currentLine, ref reader, ref device, ref worker);

                                        // Update ASAPDevice Parsing Progress
                                        if (device.HasMeasurements == true && (device.MeasurementCount % 10) == 0)
                                        {
                                            // After every tenth measurement (the 10th, 20th and so
                                            // on) a message such as "MEASUREMENT 20: name" is
                                            // sent. The name comes from the entry at the last
                                            // position of the device's dictionary. The blocks
                                            // below follow the same pattern for their own
                                            // collections.
                                            UpdateProgress(progress, currentKeyword, device.MeasurementCount, device.Measurements.ElementAt(device.MeasurementCount - 1).Value.Name, ref worker);
                                        }
                                    }
                                } break;
                            case ASAP2_KEYWORDS.CHARACTERISTIC:
                                {
                                    if (device == null)
                                    {
                                        throw new XCPException("Invalid ASAP Device!", ASAP2_KEYWORDS.CHARACTERISTIC, "Parse");
                                    }

                                    if (XCPHelper.IsBeginTag(ref currentLine) == true) // Matched t_characteristic
                                    {
                                        XCPHelper.ParseCharacteristic(currentLine, ref reader, ref device, ref worker);

                                        // Update ASAPDevice Parsing Progress
                                        if (device.HasCharacteristics == true && (device.CharacteristicCount % 10) == 0)
                                        {
                                            UpdateProgress(progress, currentKeyword, device.CharacteristicCount, device.Characteristics.ElementAt(device.CharacteristicCount - 1).Value.Name, ref worker);
                                        }
                                    }
                                } break;
                            case ASAP2_KEYWORDS.AXIS_PTS:
                                {
                                    if (device == null)
                                    {
                                        throw new XCPException("Invalid ASAP Device!", ASAP2_KEYWORDS.AXIS_PTS, "Parse");
                                    }

                                    if (XCPHelper.IsBeginTag(ref currentLine) == true) // Matched t_AxisPoints
                                    {
                                        XCPHelper.ParseAxisPoints(currentLine, ref reader, ref device, ref worker);

                                        // Update ASAPDevice Parsing Progress
                                        if (device.HasAxisPoints == true && (device.AxisPointsCount % 10) == 0)
                                        {
                                            UpdateProgress(progress, currentKeyword, device.AxisPointsCount, device.AxisPoints.ElementAt(device.AxisPointsCount - 1).Value.Name, ref worker);
                                        }
                                    }
                                } break;
                            case ASAP2_KEYWORDS.COMPU_METHOD:
                                {
                                    if (device == null)
                                    {
                                        throw new XCPException("Invalid ASAP Device!", ASAP2_KEYWORDS.COMPU_METHOD, "Parse");
                                    }

                                    if (XCPHelper.IsBeginTag(ref currentLine)) // Matched t_CompuMethod
                                    {
                                        XCPHelper.ParseCompuMethod(currentLine, ref reader, ref device, ref worker);

                                        // Update ASAPDevice Parsing Progress
                                        if (device.HasComputeMethods == true && (device.ComputeMethodsCount % 10) == 0)
                                        {
                                            UpdateProgress(progress, currentKeyword, device.ComputeMethodsCount, device.ComputeMethods.ElementAt(device.ComputeMethodsCount - 1).Value.Name, ref worker);
                                        }
                                    }
                                } break;
                            case ASAP2_KEYWORDS.COMPU_TAB:
                                {
                                    if (device == null)
                                    {
                                        throw new XCPException("Invalid ASAP Device!", ASAP2_KEYWORDS.COMPU_TAB, "Parse");
                                    }

                                    if (XCPHelper.IsBeginTag(ref currentLine)) // Matched t_CompuTab
                                    {
                                        XCPHelper.ParseCompuTab(currentLine, ref reader, ref device, ref worker);

                                        // Update ASAPDevice Parsing Progress
                                        if (device.HasComputeTables == true && (device.ComputeTablesCount % 10) == 0)
                                        {
                                            UpdateProgress(progress, currentKeyword, device.ComputeTablesCount, device.ComputeTables.ElementAt(device.ComputeTablesCount - 1).Value.Name, ref worker);
                                        }
                                    }
                                } break;
                            case ASAP2_KEYWORDS.COMPU_VTAB:
                                {
                                    if (device == null)
                                    {
                                        throw new XCPException("Invalid ASAP Device!", ASAP2_KEYWORDS.COMPU_VTAB, "Parse");
                                    }

                                    if (XCPHelper.IsBeginTag(ref currentLine)) // Matched t_CompuVTab
                                    {
                                        XCPHelper.ParseCompuVTab(currentLine, ref reader, ref device, ref worker);

                                        // Update ASAPDevice Parsing Progress
                                        if (device.HasComputeVerbalTables == true && (device.ComputeVerbalTablesCount % 10) == 0)
                                        {
                                            UpdateProgress(progress, currentKeyword, device.ComputeVerbalTablesCount, device.ComputeVerbalTables.ElementAt(device.ComputeVerbalTablesCount - 1).Value.Name, ref worker);
                                        }
                                    }
                                } break;
                            case ASAP2_KEYWORDS.FUNCTION:
                                {
                                    if (device == null)
                                    {
                                        throw new XCPException("Invalid ASAP Device!", ASAP2_KEYWORDS.FUNCTION, "Parse");
                                    }

                                    if (XCPHelper.IsBeginTag(ref currentLine) == true) // Matched t_Function
                                    {
                                        XCPHelper.ParseFunction(currentLine, ref reader, ref device, ref worker);
                                        // Update ASAPDevice Parsing Progress
                                        if (device.HasFunctions == true && (device.FunctionsCount % 10) == 0)
                                        {
                                            UpdateProgress(progress, currentKeyword, device.FunctionsCount, device.Functions.ElementAt(device.FunctionsCount - 1).Value.Name, ref worker);
                                        }
                                    }
                                } break;
                            case ASAP2_KEYWORDS.RECORD_LAYOUT:
                                {
                                    if (device == null)
                                    {
                                        throw new XCPException("Invalid ASAP Device!", ASAP2_KEYWORDS.RECORD_LAYOUT, "Parse");
                                    }

                                    if (XCPHelper.IsBeginTag(ref currentLine)) // Matched t_RecordLayout
                                    {
                                        XCPHelper.ParseRecordLayout(currentLine, ref reader, ref device, ref worker);
                                        // Update ASAPDevice Parsing Progress
                                        if (device.HasRecordLayouts == true && (device.RecordLayoutsCount % 10) == 0)
                                        {
                                            UpdateProgress(progress, currentKeyword, device.RecordLayoutsCount, device.RecordLayouts.ElementAt(device.RecordLayoutsCount - 1).Value.Name, ref worker);
                                        }
                                    }
                                } break;
                            case ASAP2_KEYWORDS.IF_DATA:
                                {
                                    if (device == null)
                                    {
                                        throw new XCPException("Invalid ASAP Device!", ASAP2_KEYWORDS.IF_DATA, "Parse");
                                    }

                                    // Two independent checks run on the same line. A plain XCP
                                    // block with a begin tag goes to ParseXCPCommon. A line
                                    // matching the XCPplus form goes to ParseXCPPlus without a
                                    // begin-tag check. IF_DATA blocks of any other name are
                                    // skipped.
                                    if (XCPHelper.MatchesIfDataTag(currentLine, "XCP") && XCPHelper.IsBeginTag(ref currentLine))
                                    {
                                        XCPHelper.ParseXCPCommon(ref currentLine, ref reader, ref device, ref worker);
                                    }

                                    int version;
                                    if (XCPHelper.MatchesIfDataXCPplusTag(currentLine, out version))
                                    {
                                        XCPHelper.ParseXCPPlus(ref currentLine, ref reader, ref device, ref worker);
                                    }
                                } break;
                            case ASAP2_KEYWORDS.MOD_PAR:
                                {
                                    if (device == null)
                                    {
                                        throw new XCPException("Invalid ASAP Device!", ASAP2_KEYWORDS.MOD_PAR, "Parse");
                                    }

                                    // MOD_PAR is handed to its parser whether or not the line
                                    // carries a begin tag.
                                    XCPHelper.ParseModPar(currentLine, ref reader, ref device, ref worker);
                                } break;
                        }
                    }
                } // End of while loop

                // Paths are arranged again here because each module is added, and its paths
                // arranged, at its begin tag, before ParseFunction has added that module's
                // functions.
                UpdateProgress(100, "Arranging paths...", ref worker);
                database.ArrangePaths();
                UpdateProgress(100, "Resolving conversion methods...", ref worker);

                string error;
                // A failed resolution is reported rather than thrown: database becomes null and
                // the worker gets the error text, so callers must check for null.
                if (!database.ResolveComputeMethods(out error))
                {
                    database = null;
                    UpdateProgress(0, "ERROR: " + error, ref worker);
                    return;
                }

                UpdateProgress(0, "Done!", ref worker);
            }
            catch (OperationCanceledException)
            {
                // Cancellation discards the partial database and returns without an exception
                // reaching the caller.
                database = null;
                worker.CancelAsync();
                UpdateProgress(0, "Cancelled by user...", ref worker);
                return;
            }
            catch (Exception ex)
            {
                // Keeps the message in ErrorDetails before rethrowing.
                ErrorDetails = ex.Message;
                throw ex;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }

                // After the reader is closed, a full collection is forced and
                // WaitForFullGCComplete is called with a 2000 ms timeout. This runs after success,
                // cancellation and failure alike.
                GC.Collect();
                GC.WaitForFullGCComplete(2000);
            }
        }
        /// <summary>
        /// Writes database to path with BinaryFormatter and reports 0 before writing and 100 after.
        /// The existence check runs before the null check, so an existing file with overwrite false
        /// raises IOException even for a null database. With overwrite true, File.Create truncates
        /// the old file.
        /// </summary>
        public static void SerializeDatabase(string path, bool overwrite, ASAPDatabase database, ref BackgroundWorker worker)
        {
            if (File.Exists(path) && !overwrite)
            {
                throw new IOException("ASAP database already exists and overwriting is not valid!");
            }

            // Serialize if database is not null
            if (database != null)
            {
                using (Stream writer = File.Create(path))
                {
                    BinaryFormatter bf = new BinaryFormatter();
                    UpdateProgress(0, "Serializing Database: " + database.ProjectName, ref worker);
                    bf.Serialize(writer, database);
                    writer.Close();
                }
                UpdateProgress(100, "Done!", ref worker);
            }
            else throw new ArgumentNullException("database", "ASAPDatabase is null!");
        }
        /// <summary>
        /// Reads a database written by SerializeDatabase and resolves its conversion methods. If
        /// resolution fails, database is null and the error goes to the worker instead of being
        /// thrown. A missing file or a failing Deserialize throws.
        /// </summary>
        public static void DeserializeDatabase(string path, out ASAPDatabase database, ref BackgroundWorker worker)
        {
            // Ensure the file exists at path
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("File does not exist!", path);
            }

            using (Stream reader = File.Open(path, FileMode.Open))
            {
                BinaryFormatter bf = new BinaryFormatter { Binder = DatabaseBinder };
                if (path.Contains("\\"))
                {
                    // Shows the path only from its last separator on, so C:\data\engine.db appears
                    // as "...\engine.db". Backslash is tested first, so a path containing both
                    // separators is cut at its last backslash.
                    UpdateProgress(0, string.Format("Deserializing database from ...{0}", path.Remove(0, path.LastIndexOf("\\"))), ref worker);
                }
                else if (path.Contains("/"))
                {
                    UpdateProgress(0, string.Format("Deserializing database from ...{0}", path.Remove(0, path.LastIndexOf("/"))), ref worker);
                }
                else
                {
                    UpdateProgress(0, "Deserializing database...", ref worker);
                }
                // The cast throws if the root object of the stream is not an ASAPDatabase.
                database = (ASAPDatabase)bf.Deserialize(reader);

                string error;
                // On this early return the using block still disposes the stream, but no
                // collection is forced.
                if (!database.ResolveComputeMethods(out error))
                {
                    database = null;
                    UpdateProgress(0, "ERROR: " + error, ref worker);
                    return;
                }

                reader.Close();
                GC.Collect();
                GC.WaitForFullGCComplete(2000);
            }
        }
        /// <summary>
        /// Same steps as DeserializeDatabase, without progress. Every failure, including a missing
        /// file and a failed conversion-method resolution, gives false with database null. A full
        /// collection is forced on every exit.
        /// </summary>
        public static bool TryDeserializeDatabase(string path, out ASAPDatabase database)
        {
            try
            {
                // Ensure the file exists at path
                if (!File.Exists(path))
                {
                    throw new FileNotFoundException("File does not exist!", path);
                }

                using (Stream reader = File.Open(path, FileMode.Open))
                {
                    BinaryFormatter bf = new BinaryFormatter { Binder = DatabaseBinder };
                    database = (ASAPDatabase)bf.Deserialize(reader);

                    string error;
                    if (!database.ResolveComputeMethods(out error))
                    {
                        database = null;
                    }

                    reader.Close();
                }

                // True only when resolution succeeded, because database was cleared above
                // otherwise.
                return (database != null);
            }
            catch
            {
                database = null;
                return false;
            }
            finally
            {
                GC.Collect();
                GC.WaitForFullGCComplete(2000);
            }
        }
        /// <summary>
        /// Same steps as SerializeDatabase, without progress. Every exception becomes false,
        /// including the existing-file and null-database ones thrown here. File.Create has already
        /// created or truncated the target before Serialize runs, so a failure while writing leaves
        /// that file in place.
        /// </summary>
        public static bool TrySerializeDatabase(string path, bool overwrite, ASAPDatabase database)
        {
            try
            {
                if (File.Exists(path) && !overwrite)
                {
                    throw new IOException("ASAP database already exists and overwriting is not valid!");
                }

                // Serialize if database is not null
                if (database != null)
                {
                    using (Stream writer = File.Create(path))
                    {
                        BinaryFormatter bf = new BinaryFormatter();
                        bf.Serialize(writer, database);
                        writer.Close();
                    }
                }
                else throw new ArgumentNullException("database", "ASAPDatabase is null!");

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Every UpdateProgress overload does nothing when the worker is null or does not report
        /// progress.
        /// </summary>
        private static void UpdateProgress(int progress, ref BackgroundWorker worker)
        {
            if (worker != null && worker.WorkerReportsProgress)
            {
                worker.ReportProgress(progress);
            }
        }
        /// <summary>
        /// Sends the state text as the user state of the progress event.
        /// </summary>
        private static void UpdateProgress(int progress, string state, ref BackgroundWorker worker)
        {
            if (worker != null && worker.WorkerReportsProgress)
            {
                worker.ReportProgress(progress, state);
            }
        }
        /// <summary>
        /// Prefixes the state with a bracketed line number: 42 and "x" give "[42]: x".
        /// </summary>
        private static void UpdateProgress(long lineNumber, int progress, string state, ref BackgroundWorker worker)
        {
            if (worker != null && worker.WorkerReportsProgress)
            {
                worker.ReportProgress(progress, string.Format("[{0}]: {1}", lineNumber, state));
            }
        }
        /// <summary>
        /// Formats the keyword name, a running count and the item name, e.g. "CHARACTERISTIC 30:
        /// name".
        /// </summary>
        private static void UpdateProgress(int progress, ASAP2_KEYWORDS keyword, int number, string name, ref BackgroundWorker worker)
        {
            if (worker != null && worker.WorkerReportsProgress)
            {
                worker.ReportProgress(progress, string.Format("{0} {1}: {2}", keyword, number, name));
            }
        }
    }
}
