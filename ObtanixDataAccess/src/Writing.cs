// Write scheduling: one write at a time per document, and copying a document's values onto another.
using System;
using System.Collections.Generic;
using System.Linq;
using Obtanix.Sid;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// Runs the writes of one document one after another in the order they were asked for. Each write
    /// is reported finished or failed to its caller before the next starts; a write that throws is
    /// reported failed.
    /// </summary>
    public class ParameterWriteScheduler
    {
        private sealed class PendingWrite
        {
            public Action<WriteFinishedDelegate> Write;
            public WriteFinishedDelegate Finished;
        }

        private readonly Queue<PendingWrite> _pending = new Queue<PendingWrite>();
        private PendingWrite _current;
        private bool _starting;

        public bool IsWriting { get { return _current != null; } }
        public int PendingCount { get { return _pending.Count; } }

        public void Schedule(Action<WriteFinishedDelegate> write, WriteFinishedDelegate writeFinished)
        {
            _pending.Enqueue(new PendingWrite { Write = write, Finished = writeFinished });
            StartNext();
        }

        /// <summary>
        /// Drops the writes not yet started; the running one still reports.
        /// </summary>
        public void Cancel()
        {
            _pending.Clear();
        }

        internal static void ScheduleOn(ParameterWriteScheduler scheduler, Action<WriteFinishedDelegate> write, WriteFinishedDelegate writeFinished)
        {
            if (scheduler != null)
            {
                scheduler.Schedule(write, writeFinished);
                return;
            }
            try
            {
                write(writeFinished ?? delegate { });
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("Write failed: " + e.Message, "DataAccess");
                if (writeFinished != null) writeFinished(false);
            }
        }

        private void StartNext()
        {
            if (_starting) return;
            _starting = true;
            try
            {
                while (_current == null && _pending.Count > 0)
                {
                    PendingWrite write = _pending.Dequeue();
                    _current = write;
                    try
                    {
                        write.Write(didSucceed => Finished(write, didSucceed));
                    }
                    catch (Exception e)
                    {
                        System.Diagnostics.Trace.WriteLine("Write failed: " + e.Message, "DataAccess");
                        Finished(write, false);
                    }
                }
            }
            finally
            {
                _starting = false;
            }
        }

        private void Finished(PendingWrite write, bool didSucceed)
        {
            if (write != _current) return;
            _current = null;
            if (write.Finished != null) write.Finished(didSucceed);
            StartNext();
        }
    }

    /// <summary>
    /// Copies the values of a set of parameters (a settings file, an editing buffer) onto the
    /// same-named parameters of a target document, one at a time. Finishes with writeFinished when
    /// every write succeeded, else with writeFailed naming the parameters that failed.
    /// </summary>
    public class ParameterWriter
    {
        private readonly List<IParameter> _parameters;
        private readonly IParameterDocument _target;
        private readonly Action _writeFinished;
        private readonly Action<string> _writeFailed;
        private readonly List<string> _failures = new List<string>();
        private int _next;

        public event Action<int> ParameterWritten;
        private int _written;

        public ParameterWriter(IEnumerable<IParameter> parameters, IParameterDocument targetParameterDocument, Action writeFinished, Action<string> writeFailed)
        {
            _parameters = parameters.ToList();
            _target = targetParameterDocument;
            _writeFinished = writeFinished;
            _writeFailed = writeFailed;
        }

        public int ParameterCount { get { return _parameters.Count; } }

        public void Start()
        {
            _next = 0;
            _written = 0;
            _failures.Clear();
            WriteNext();
        }

        private void WriteNext()
        {
            while (_next < _parameters.Count)
            {
                IParameter source = _parameters[_next++];
                if (!source.IsValued) continue;
                if (BeginWrite(source)) return;
                _failures.Add(source.Name.ToString());
            }
            if (_failures.Count == 0)
            {
                if (_writeFinished != null) _writeFinished();
            }
            else if (_writeFailed != null)
            {
                _writeFailed("Unable to write: " + string.Join(", ", _failures.ToArray()));
            }
        }

        private bool BeginWrite(IParameter source)
        {
            WriteFinishedDelegate finished = didSucceed => Written(source, didSucceed);
            var basic = source as IBasicParameter;
            if (basic != null)
            {
                IBasicParameter target = _target.Parameter(source.Name);
                if (target == null) return false;
                target.WriteValue(basic.TextValue, finished);
                return true;
            }
            var array = source as IArrayParameter;
            if (array != null)
            {
                IArrayParameter target = _target.GetArrayParameter(source.Name);
                if (target == null) return false;
                target.WriteValues(0, array.TextValue.Elements, finished);
                return true;
            }
            var structure = source as StructureParameter;
            if (structure != null)
            {
                StructureParameter target = _target.GetStructureParameter(source.Name);
                if (target == null) return false;
                target.WriteValue(structure.TextValue, finished);
                return true;
            }
            var logicManager = source as ILogicManagerParameter;
            if (logicManager != null)
            {
                ILogicManagerParameter target = _target.GetLogicManagerParameter(source.Name);
                if (target == null) return false;
                target.WriteValue(logicManager.Value, finished);
                return true;
            }
            var table = source as LookupTableParameter;
            if (table != null)
            {
                LookupTableParameter target = _target.GetTableParameter(source.Name);
                if (target == null) return false;
                target.WriteValues(table, finished);
                return true;
            }
            return false;
        }

        private void Written(IParameter source, bool didSucceed)
        {
            if (!didSucceed) _failures.Add(source.Name.ToString());
            _written++;
            if (ParameterWritten != null) ParameterWritten(_written);
            WriteNext();
        }
    }
}
