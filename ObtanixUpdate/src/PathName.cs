// A path of names joined by '/', read from '/' or '\' separated text.
using System;
using System.Linq;

namespace Obtanix.Update
{
    public class PathName : IEquatable<PathName>
    {
        public static readonly PathName Root = new PathName("/");

        private readonly string[] _names;
        private readonly bool _isAbsolute;

        public PathName(string path)
        {
            path = path ?? string.Empty;
            _isAbsolute = path.StartsWith("/") || path.StartsWith("\\");
            _names = path.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries);
        }

        private PathName(string[] names, bool isAbsolute)
        {
            _names = names;
            _isAbsolute = isAbsolute;
        }

        public string[] Names { get { return (string[])_names.Clone(); } }

        public string FileName { get { return _names.Length == 0 ? string.Empty : _names[_names.Length - 1]; } }

        public PathName AppendName(string name)
        {
            return Append(new PathName(name));
        }

        public PathName Append(PathName path)
        {
            return new PathName(_names.Concat(path._names).ToArray(), _isAbsolute);
        }

        public bool Equals(PathName other)
        {
            return other != null && _isAbsolute == other._isAbsolute && _names.SequenceEqual(other._names);
        }

        public override bool Equals(object other)
        {
            return Equals(other as PathName);
        }

        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }

        public override string ToString()
        {
            return (_isAbsolute ? "/" : string.Empty) + string.Join("/", _names);
        }
    }
}
