/*
 * Builds an ASAPDatabase either by parsing an .a2l text file keyword by keyword or by reading back
 * a binary .a2ls copy, and runs that work on a background task. The constructor checks the file
 * and picks the mode from its extension. Load sends the work to Deserialize or to Parse. After a
 * successful parse with AutoSerialize set, Serialize writes an .a2ls beside the source. Parse
 * keeps the current MODULE device open between its begin and end tags and hands each block to
 * ASAPDatabaseHelper. It then arranges paths and resolves compute methods. Every stage reports
 * through the optional IProgress.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Runtime.Serialization.Formatters.Binary;
using ObdaFen.Common.IO;

namespace ObdaFen.Protocols.Xcp
{
    /// <summary>
    /// The A2L Parser.
    /// </summary>
    public sealed class A2LParser
    {
        /// <summary>
        /// Regex pattern to obtain the file name and extension.
        /// </summary>
        private static string REGEX_A2L_FILE_NAME_FORMAT = @"^(.+)([\.a2l|\.a2ls])$";

        /// <summary>
        /// Gets the input file name (either serialized/deserialized or not serialized).
        /// </summary>
        public string FileName { get; private set; }

        /// <summary>
        /// Gets the input file name without extension.
        /// </summary>
        public string FileNameWithoutExtension
        {
            get
            {
                // FileName is set only in the constructor, after the file has been checked to
                // exist. For example, "C:\d\engine.a2l" gives "engine".
                return System.IO.Path.GetFileNameWithoutExtension(FileName);
            }
        }

        /// <summary>
        /// Gets whether the file comes from a serialized file or not (.a2ls).
        /// </summary>
        public bool IsSerialized { get; private set; }

        /// <summary>
        /// Gets whether the parser should serialize when the source file is not serialized (.a2l).
        /// </summary>
        public bool AutoSerialize { get; private set; }

        /// <summary>
        /// Creates an instance of the A2L parser.
        /// </summary>
        /// <param name="fileName">The full name of the A2L file (or serialized A2L file) to load.</param>
        /// <param name="autoSerialize">Whether to serialize the A2L file if it is not serialized. <see cref="AutoSerialize"/></param>
        public A2LParser(string fileName, bool autoSerialize = true)
        {
            // Only null or empty is caught here. A whitespace or nonexistent path fails the
            // File.Exists check below instead and raises FileNotFoundException.
            if (String.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException("fileName", "Filename must be a valid .a2l or .a2ls file.");
            }

            if (!System.IO.File.Exists(fileName))
            {
                throw new System.IO.FileNotFoundException(String.Format("File {0} was not found.", fileName), fileName);
            }

            this.FileName = fileName;

            this.AutoSerialize = autoSerialize;

            // The suffix match ignores case, so "ENGINE.A2LS" counts as serialized. Every other
            // extension, not just ".a2l", takes the text-parsing path in Load.
            this.IsSerialized = this.FileName.ToLowerInvariant().EndsWith(".a2ls");
        }

        /// <summary>
        /// Runs the parsing algorithm asynchronously on the specified source file.
        /// </summary>
        /// <param name="progress">The method to call back regarding further updates on the status of the parsing engine.</param>
        /// <param name="cancellationToken">The cancellation token to cancel the parsing operation.</param>
        /// <returns>The database validated from the specified file and the context in which the parsing occurred.</returns>
        public Task<ASAPDatabase> Load(IProgress<A2LParserStatusReport> progress, System.Threading.CancellationToken cancellationToken)
        {
            if (IsSerialized)
            {
                // Deserialize does not receive the token. Cancellation only stops this task if it
                // is requested before the task starts running.
                return Task.Factory.StartNew<ASAPDatabase>(() => { return Deserialize(progress); }, cancellationToken, TaskCreationOptions.PreferFairness, TaskScheduler.Default);
            }
            else
            {
                // The continuation is scheduled with TaskContinuationOptions.None, so it also runs
                // after Parse faults or is cancelled. It carries the same token, so a cancellation
                // requested before it starts cancels the returned task.
                return Task.Factory.StartNew<ASAPDatabase>(() => { return Parse(progress, cancellationToken); }, cancellationToken, TaskCreationOptions.PreferFairness, TaskScheduler.Default)
                .ContinueWith((tsk) =>
                    {
                        // The .a2ls copy is written only after a clean parse that produced a
                        // database. Faulted or cancelled runs skip straight to reading Result.
                        if (tsk.Status == TaskStatus.RanToCompletion && tsk.Result != null
                            && this.AutoSerialize)
                        {
                            try
                            {
                                // The write runs before the result is handed back, so the caller
                                // also waits for the .a2ls to be written. Exceptions other than
                                // the two caught below escape the lambda and fault the returned
                                // task.
                                Serialize(tsk.Result, progress);
                            }
                            catch (UnauthorizedAccessException)
                            {
                                // The serialized copy is optional; the parsed database is still returned.
                            }
                            catch (System.IO.IOException)
                            {
                                // The serialized copy is optional; the parsed database is still returned.
                            }
                        }

                        // On a faulted or cancelled antecedent, reading Result throws an
                        // AggregateException. That exception becomes the fault of the task
                        // returned from Load.
                        return tsk.Result;

                    }, cancellationToken, TaskContinuationOptions.None, TaskScheduler.Default);
            }

        }

        /// <summary>
        /// Parses the specified .a2l file.
        /// </summary>
        /// <param name="progress">The method called when the parser made further progress.</param>
        /// <param name="cancellationToken">The token to listen to cancel the parsing operation.</param>
        /// <returns>The parsed ASAP database with its context.</returns>
        private ASAPDatabase Parse(IProgress<A2LParserStatusReport> progress, System.Threading.CancellationToken cancellationToken)
        {
            // The reader is declared outside the using so that the finally block can reach it. It
            // is also passed by ref into the helpers, which read further lines from it.
            A2LStreamReader sr = null;
            var asapDatabase = new ASAPDatabase(this.FileName);

            A2LParserStatusReport status = new A2LParserStatusReport(0, "Starting...");

            // Set by GetASAP2Keyword and used only by the switch. The zero start value is just a
            // placeholder.
            ASAP2_KEYWORDS keyword = 0;
            // The MODULE currently open. It is set by ParseModule and cleared at the MODULE end
            // tag. Every per-device keyword throws while it is null.
            ASAPDevice device = null;
            string nextLine = String.Empty;
            // When a helper sets this flag, nextLine already holds a line it read ahead. The next
            // iteration processes that line instead of reading a new one.
            bool lineConsumed = false;
            // The text sent in progress reports. It changes at every tenth item of a kind and when
            // a module closes.
            string lastRecordedStatus = "Starting...";
            int currentProgress = 0;

            try
            {
                using (sr = new A2LStreamReader(this.FileName))
                {
                    while (!sr.EndOfStream)
                    {
                        if (cancellationToken.IsCancellationRequested)
                        {
                            throw new OperationCanceledException(cancellationToken);
                        }

                        // Position is the underlying stream's offset, which moves in buffer-sized
                        // steps, so the percentage jumps. For example, Position 512000 with Length
                        // 2048000 gives 25. The loop only runs while data remains, so Length is
                        // nonzero here.
                        currentProgress = (int)((sr.BaseStream.Position * 100d) / sr.BaseStream.Length);

                        // status is never reassigned after its creation with 0 and "Starting...".
                        // A report therefore goes out on every line once the percentage leaves 0
                        // or the status text changes.
                        if (((int)status.Progress != currentProgress || !String.Equals(status.Status, lastRecordedStatus)))
                        {
                            if (progress != null)
                            {
                                progress.Report(new A2LParserStatusReport(device, sr.LineNumber, (double)currentProgress, lastRecordedStatus));
                            }
                        }

                        // Lines are trimmed before keyword matching. A line left by a helper is
                        // reused without being trimmed again.
                        nextLine = (lineConsumed) ? nextLine : sr.ReadLine().Trim();
                        lineConsumed = false;

                        // Start at Keyword
                        if (!ASAPDatabaseHelper.IgnoreLine(ref nextLine)
                            && ASAPDatabaseHelper.GetASAP2Keyword(ref nextLine, out keyword))
                        {
                            int index = 0;
                            switch (keyword)
                            {
                                case ASAP2_KEYWORDS.ASAP2_VERSION:
                                    // ASAP2_VERSION is a single-line entry, so no begin tag is
                                    // checked.
                                    ASAPDatabaseHelper.ParseASAPVersion(nextLine, ref asapDatabase);
                                    break;
                                case ASAP2_KEYWORDS.PROJECT:
                                    // Only the begin line starts the project parse. An end line
                                    // for PROJECT matches the keyword and then does nothing.
                                    if (ASAPDatabaseHelper.IsBeginTag(ref nextLine))
                                    {
                                        ASAPDatabaseHelper.ParseProject(ref nextLine, ref lineConsumed, ref sr, ref asapDatabase, cancellationToken);
                                    }
                                    break;
                                case ASAP2_KEYWORDS.MODULE:
                                    if (ASAPDatabaseHelper.IsBeginTag(ref nextLine))
                                    {
                                        // The new device stays current until the MODULE end tag.
                                        // AddASAPDevice keeps the first device registered under a
                                        // name, returns false for a later one, and rebuilds paths
                                        // after each addition.
                                        ASAPDatabaseHelper.ParseModule(ref nextLine, ref lineConsumed, ref sr, out device, cancellationToken);
                                        asapDatabase.AddASAPDevice(device);
                                    }
                                    else if (ASAPDatabaseHelper.IsEndTag(ref nextLine) && device != null)
                                    {
                                        // Clearing the device means any element keyword after this
                                        // and before the next MODULE begin throws "Invalid ASAP
                                        // Device!".
                                        lastRecordedStatus = "Module " + device.Name + " Done!";
                                        device = null;
                                    }
                                    else if (ASAPDatabaseHelper.IsEndTag(ref nextLine) && device == null)
                                    {
                                        // An end tag with no open device is treated as a malformed
                                        // file. The generic catch below reports it as a fatal
                                        // error.
                                        throw new XCPException("Invalid ASAP Device - no begin tag!", ASAP2_KEYWORDS.MODULE, "Parse");
                                    }
                                    break;
                                case ASAP2_KEYWORDS.MOD_COMMON:
                                    // Every per-device keyword checks for an open MODULE first.
                                    // This makes element order matter: elements must appear inside
                                    // a MODULE block.
                                    if (device == null)
                                    {
                                        throw new XCPException("Invalid ASAP Device!", ASAP2_KEYWORDS.MOD_COMMON, "Parse");
                                    }

                                    if (ASAPDatabaseHelper.IsBeginTag(ref nextLine))
                                    {
                                        ModCom modCommon;
                                        // A later MOD_COMMON block replaces the ModCommon from an
                                        // earlier one on the same device.
                                        ASAPDatabaseHelper.ParseModCommon(nextLine, ref sr, out modCommon, cancellationToken);
                                        device.ModCommon = modCommon;
                                    }
                                    break;
                                case ASAP2_KEYWORDS.MEASUREMENT:
                                    if (device == null)
                                    {
                                        throw new XCPException("Invalid ASAP Device!", ASAP2_KEYWORDS.MEASUREMENT, "Parse");
                                    }

                                    if (ASAPDatabaseHelper.IsBeginTag(ref nextLine))
                                    {
                                        ASAPDatabaseHelper.ParseMeasurement(nextLine, ref sr, ref device, cancellationToken);

                                        // When MeasurementCount reaches 10, 20, 30 and so on, the
                                        // status becomes the name of the last entry in the
                                        // collection's enumeration order. The other kinds below
                                        // update their status the same way.
                                        if (device.HasMeasurements && (device.MeasurementCount % 10) == 0)
                                        {
                                            lastRecordedStatus = device.Measurements.Last().Value.Name;
                                        }
                                    }
                                    break;
                                case ASAP2_KEYWORDS.CHARACTERISTIC:
                                    if (device == null)
                                    {
                                        throw new XCPException("Invalid ASAP Device!", ASAP2_KEYWORDS.CHARACTERISTIC, "Parse");
                                    }

                                    if (ASAPDatabaseHelper.IsBeginTag(ref nextLine))
                                    {
                                        ASAPDatabaseHelper.ParseCharacteristic(nextLine, ref sr, ref device, cancellationToken);

                                        if (device.HasCharacteristics && (device.CharacteristicCount % 10) == 0)
                                        {
                                            lastRecordedStatus = device.Characteristics.Last().Value.Name;
                                        }
                                    }
                                    break;
                                case ASAP2_KEYWORDS.AXIS_PTS:
                                    if (device == null)
                                    {
                                        throw new XCPException("Invalid ASAP Device!", ASAP2_KEYWORDS.AXIS_PTS, "Parse");
                                    }

                                    if (ASAPDatabaseHelper.IsBeginTag(ref nextLine))
                                    {
                                        ASAPDatabaseHelper.ParseAxisPoints(nextLine, ref sr, ref device, cancellationToken);

                                        if (device.HasAxisPoints && (device.AxisPointsCount % 10) == 0)
                                        {
                                            lastRecordedStatus = device.AxisPoints.Last().Value.Name;
                                        }
                                    }
                                    break;
                                case ASAP2_KEYWORDS.COMPU_METHOD:
                                    if (device == null)
                                    {
                                        throw new XCPException("Invalid ASAP Device!", ASAP2_KEYWORDS.COMPU_METHOD, "Parse");
                                    }

                                    if (ASAPDatabaseHelper.IsBeginTag(ref nextLine))
                                    {
                                        ASAPDatabaseHelper.ParseCompuMethod(nextLine, ref sr, ref device, cancellationToken);

                                        if (device.HasComputeMethods && (device.ComputeMethodsCount % 10) == 0)
                                        {
                                            lastRecordedStatus = device.ComputeMethods.Last().Value.Name;
                                        }
                                    }
                                    break;
                                case ASAP2_KEYWORDS.COMPU_TAB:
                                    if (device == null)
                                    {
                                        throw new XCPException("Invalid ASAP Device!", ASAP2_KEYWORDS.COMPU_TAB, "Parse");
                                    }

                                    if (ASAPDatabaseHelper.IsBeginTag(ref nextLine))
                                    {
                                        ASAPDatabaseHelper.ParseCompuTab(nextLine, ref sr, ref device, cancellationToken);

                                        if (device.HasComputeTables && (device.ComputeTablesCount % 10) == 0)
                                        {
                                            lastRecordedStatus = device.ComputeTables.Last().Value.Name;
                                        }
                                    }
                                    break;
                                case ASAP2_KEYWORDS.COMPU_VTAB:
                                    if (device == null)
                                    {
                                        throw new XCPException("Invalid ASAP Device!", ASAP2_KEYWORDS.COMPU_VTAB, "Parse");
                                    }

                                    if (ASAPDatabaseHelper.IsBeginTag(ref nextLine))
                                    {
                                        ASAPDatabaseHelper.ParseCompuVTab(nextLine, ref sr, ref device, cancellationToken);

                                        if (device.HasComputeVerbalTables && (device.ComputeVerbalTablesCount % 10) == 0)
                                        {
                                            lastRecordedStatus = device.ComputeVerbalTables.Last().Value.Name;
                                        }
                                    }
                                    break;
                                case ASAP2_KEYWORDS.FUNCTION:
                                    if (device == null)
                                    {
                                        throw new XCPException("Invalid ASAP Device!", ASAP2_KEYWORDS.FUNCTION, "Parse");
                                    }

                                    if (ASAPDatabaseHelper.IsBeginTag(ref nextLine))
                                    {
                                        ASAPDatabaseHelper.ParseFunction(nextLine, ref sr, ref device, cancellationToken);

                                        if (device.HasFunctions && (device.FunctionsCount % 10) == 0)
                                        {
                                            lastRecordedStatus = device.Functions.Last().Value.Name;
                                        }
                                    }
                                    break;
                                case ASAP2_KEYWORDS.RECORD_LAYOUT:
                                    if (device == null)
                                    {
                                        throw new XCPException("Invalid ASAP Device!", ASAP2_KEYWORDS.RECORD_LAYOUT, "Parse");
                                    }

                                    if (ASAPDatabaseHelper.IsBeginTag(ref nextLine))
                                    {
                                        ASAPDatabaseHelper.ParseRecordLayout(nextLine, ref sr, ref device, cancellationToken);

                                        if (device.HasRecordLayouts && (device.RecordLayoutsCount % 10) == 0)
                                        {
                                            lastRecordedStatus = device.RecordLayouts.Last().Value.Name;
                                        }
                                    }
                                    break;
                                case ASAP2_KEYWORDS.IF_DATA:
                                    if (device == null)
                                    {
                                        throw new XCPException("Invalid ASAP Device!", ASAP2_KEYWORDS.IF_DATA, "Parse");
                                    }

                                    // The XCP and XCPplus checks run one after the other. The
                                    // second check sees nextLine as the first helper left it
                                    // through ref. An IF_DATA entry matching neither check is
                                    // skipped.
                                    if (ASAPDatabaseHelper.MatchesIfDataTag(nextLine, "XCP") && ASAPDatabaseHelper.IsBeginTag(ref nextLine))
                                    {
                                        ASAPDatabaseHelper.ParseXCPCommon(ref nextLine, ref sr, ref device, cancellationToken);
                                    }

                                    if (ASAPDatabaseHelper.MatchesIfDataXCPplusTag(nextLine, out index))
                                    {
                                        ASAPDatabaseHelper.ParseXCPPlus(ref nextLine, ref sr, ref device, cancellationToken);
                                    }
                                    break;
                                case ASAP2_KEYWORDS.MOD_PAR:
                                    if (device == null)
                                    {
                                        throw new XCPException("Invalid ASAP Device!", ASAP2_KEYWORDS.MOD_PAR, "Parse");
                                    }

                                    // Unlike the other blocks, MOD_PAR is parsed without checking
                                    // for a begin tag, whenever its keyword appears inside a
                                    // module.
                                    ASAPDatabaseHelper.ParseModPar(nextLine, ref sr, ref device, cancellationToken);
                                    break;
                                // Keywords without a case, including any that GetASAP2Keyword
                                // recognises but are not listed here, are skipped line by line.
                                default:
                                    break;
                            }

                        }
                    }
                }
                if (progress != null)
                {
                    // This report is marked indeterminate and carries 100.
                    progress.Report(new A2LParserStatusReport(true, "Finalizing...", 100d));
                }

                // Place variables on paths after functions are fully created
                asapDatabase.ArrangePaths();

                string resolveError;
                // Resolution runs once, after every device has been read. A failure becomes an
                // XCPException carrying the helper's error text. The generic catch below then
                // reports it as a fatal error and throws again.
                if (!asapDatabase.ResolveComputeMethods(out resolveError))
                {
                    throw new XCPException(String.Format("Failed to resolve compute methods!\n{0}", resolveError));
                }

                if (progress != null)
                {
                    progress.Report(new A2LParserStatusReport(100d, "Done."));
                }
            }
            catch (OperationCanceledException opCancelledException)
            {
                if (progress != null)
                {
                    progress.Report(new A2LParserStatusReport(100d, "Operation Cancelled."));
                }

                // This catch comes first, so cancellation is reported as cancelled rather than
                // fatal. Because it carries the task's token, the task started in Load ends in the
                // Canceled state.
                throw opCancelledException;
            }
            catch (Exception exception)
            {
                // This catch handles every other failure, from file IO, the helpers, or the
                // resolve step. It reports the message and throws again, so Load's continuation
                // sees a faulted task.
                if (progress != null)
                {
                    progress.Report(new A2LParserStatusReport(100d, String.Format("Fatal Error:\n{0}", exception.Message)));
                }
                throw exception;
            }
            finally
            {
                // The using block has already disposed the reader on normal exit. This call also
                // covers exceptions thrown from inside that block.
                if (sr != null)
                {
                    sr.Close();
                }
            }

            // Reached only when no exception occurred. At that point paths are arranged and
            // compute methods are resolved.
            return asapDatabase;
        }

        /// <summary>
        /// Serializes the specified database (and its context) in the same directory as the source file using the same name.
        /// </summary>
        /// <param name="database">The database to serialize.</param>
        /// <param name="progress">The method to call back upon the serialization process to share serialization progress.</param>
        private void Serialize(ASAPDatabase database, IProgress<A2LParserStatusReport> progress)
        {
            // ChangeExtension turns "C:\d\engine.a2l" into "C:\d\engine.a2ls". File.Create
            // overwrites an existing copy. Access and IO failures here are caught in Load.
            using (System.IO.Stream stream = System.IO.File.Create(System.IO.Path.ChangeExtension(this.FileName, "a2ls")))
            {
                var bf = new BinaryFormatter();

                if (progress != null)
                {
                    // Both serialization reports are indeterminate with progress 0.
                    progress.Report(new A2LParserStatusReport(true, String.Format("Serializing {0}...", this.FileNameWithoutExtension), 0d));
                }

                // The formatter calls ASAPDatabase.GetObjectData. This stores the named fields,
                // including the source path and its last write time, which
                // IsInSyncWithCachedSourceFile later compares.
                bf.Serialize(stream, database);

                if (progress != null)
                {
                    progress.Report(new A2LParserStatusReport(true, "Complete", 0d));
                }
            }
        }

        /// <summary>
        /// Deserializes the file into an <see cref="ASAPDatabase"/>.
        /// </summary>
        /// <param name="progress">The method to call back to provide parsing progress information.</param>
        /// <returns>The deserialized and validated ASAP Database from the deserialized source file (.a2ls).</returns>
        private ASAPDatabase Deserialize(IProgress<A2LParserStatusReport> progress)
        {
            // FileMode.Open throws if the file has vanished since the constructor checked it.
            using (System.IO.Stream stream = System.IO.File.Open(this.FileName, System.IO.FileMode.Open))
            {
                // During Deserialize the formatter consults the binder to resolve type names. The
                // binder is built from the assembly that defines ASAPDatabase.
                var bf = new BinaryFormatter { Binder = new KnownTypesSerializationBinder(typeof(ASAPDatabase).Assembly) };

                if (progress != null)
                {
                    progress.Report(new A2LParserStatusReport(true, String.Format("Deserializing {0}...", this.FileNameWithoutExtension), 0d));
                }

                // This rebuilds the object through the ASAPDatabase(SerializationInfo,
                // StreamingContext) constructor, so its source-file existence check does not run.
                // If the stored root object is of another type, the cast throws.
                var database = (ASAPDatabase)bf.Deserialize(stream);

                if (progress != null)
                {
                    progress.Report(new A2LParserStatusReport(true, "Finalizing...", 0d));
                }

                string error;
                // Compute methods are resolved again on the loaded object, as after a parse. A
                // failure is raised as FileLoadException naming the .a2ls, and the resolver's
                // error text is dropped.
                if (!database.ResolveComputeMethods(out error))
                {
                    throw new System.IO.FileLoadException("Failed to resolve compute methods.", this.FileName);
                }

                // Whether the .a2ls still matches its source .a2l is not checked here.
                // IsInSyncWithCachedSourceFile on the result provides that comparison.
                return database;
            }
        }
    }
}
