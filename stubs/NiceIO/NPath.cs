// Stand-in for the host's NiceIO library (NPath): a path value type over System.IO.
// Only the members this project calls; each does its work on the real file system.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace NiceIO
{
    public enum DeleteMode { Normal, Soft }

    public class NPath : IEquatable<NPath>, IComparable
    {
        readonly string m_Path;

        public NPath(string path)
        {
            if (path == null) throw new ArgumentNullException(nameof(path));
            path = path.Replace('\\', '/');
            while (path.Length > 1 && path.EndsWith("/") && !path.EndsWith(":/")) path = path.Substring(0, path.Length - 1);
            if (path.StartsWith("./") && path.Length > 2) path = path.Substring(2);
            m_Path = path.Length == 0 ? "." : path;
        }

        public static implicit operator NPath(string path) => path == null ? null : new NPath(path);

        public bool IsRelative => !Path.IsPathRooted(m_Path);
        public string FileName => Path.GetFileName(m_Path);
        public string FileNameWithoutExtension => Path.GetFileNameWithoutExtension(m_Path);
        public string Extension => Path.GetExtension(m_Path).TrimStart('.');
        public NPath Parent
        {
            get
            {
                var dir = Path.GetDirectoryName(m_Path);
                if (dir == null) return this;
                return new NPath(dir.Length == 0 ? "." : dir);
            }
        }
        public IEnumerable<string> Elements => m_Path.Split('/', StringSplitOptions.RemoveEmptyEntries);

        public NPath Combine(params string[] append)
        {
            var result = m_Path;
            foreach (var a in append)
            {
                if (string.IsNullOrEmpty(a)) continue;
                var p = new NPath(a).m_Path;
                if (Path.IsPathRooted(p)) throw new ArgumentException($"You cannot combine {this} with the rooted path {p}");
                result = result == "." ? p : result + "/" + p;
            }
            return new NPath(Normalize(result));
        }

        public NPath Combine(params NPath[] append) => Combine(append.Select(a => a.ToString()).ToArray());

        static string Normalize(string path)
        {
            var rooted = path.StartsWith("/");
            var parts = new List<string>();
            foreach (var e in path.Split('/'))
            {
                if (e == "." || e.Length == 0) continue;
                if (e == ".." && parts.Count > 0 && parts[parts.Count - 1] != "..") { parts.RemoveAt(parts.Count - 1); continue; }
                parts.Add(e);
            }
            var joined = string.Join("/", parts);
            return rooted ? "/" + joined : (joined.Length == 0 ? "." : joined);
        }

        public bool HasExtension(string extension) => HasExtension(new[] { extension });
        public bool HasExtension(params string[] extensions) =>
            extensions.Any(e => string.Equals(Extension, e.TrimStart('.'), StringComparison.OrdinalIgnoreCase));

        public NPath ChangeExtension(string extension) => new NPath(Path.ChangeExtension(m_Path, extension.Length == 0 ? null : extension.TrimStart('.')));

        public NPath MakeAbsolute() => IsRelative ? new NPath(Path.GetFullPath(m_Path)) : this;
        public NPath MakeAbsolute(NPath basePath) => IsRelative ? basePath.MakeAbsolute().Combine(this) : this;
        public bool IsCurrentDir => m_Path == ".";

        public NPath RelativeTo(NPath path) => new NPath(Path.GetRelativePath(path.MakeAbsolute().m_Path, MakeAbsolute().m_Path));

        public bool IsChildOf(NPath potentialBasePath)
        {
            var me = MakeAbsolute().m_Path;
            var other = potentialBasePath.MakeAbsolute().m_Path.TrimEnd('/') + "/";
            return me.StartsWith(other, StringComparison.Ordinal);
        }

        public bool IsSameAsOrChildOf(NPath potentialBasePath) => MakeAbsolute() == potentialBasePath.MakeAbsolute() || IsChildOf(potentialBasePath);

        public bool Exists() => FileExists() || DirectoryExists();
        public bool Exists(string append) => Combine(append).Exists();
        public FileAttributes Attributes => File.GetAttributes(m_Path);

        public NPath SetLastWriteTimeUtc(DateTime lastWriteTimeUtc)
        {
            File.SetLastWriteTimeUtc(m_Path, lastWriteTimeUtc);
            return this;
        }

        public NPath CreateSymbolicLink(NPath targetPath, bool targetIsDirectory)
        {
            EnsureParentDirectoryExists();
            if (targetIsDirectory) Directory.CreateSymbolicLink(m_Path, targetPath.m_Path);
            else File.CreateSymbolicLink(m_Path, targetPath.m_Path);
            return this;
        }
        public bool FileExists() => File.Exists(m_Path);
        public bool DirectoryExists() => Directory.Exists(m_Path);

        public string InQuotes(SlashMode slashMode = SlashMode.Native) => "\"" + ToString(slashMode) + "\"";

        /// <summary>A filter without '*', '?' or '.' is taken as an extension: "so" lists *.so.</summary>
        public NPath[] Files(string filter, bool recurse = false) =>
            Directory.GetFiles(m_Path, filter.IndexOfAny(new[] { '*', '?', '.' }) < 0 ? "*." + filter : filter, recurse ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly).Select(f => new NPath(f)).ToArray();
        public NPath[] Files(bool recurse = false) => Files("*", recurse);
        public NPath[] Files(string[] extensions, bool recurse = false) =>
            Files(recurse).Where(f => extensions.Any(e => f.HasExtension(e))).ToArray();

        public NPath[] Directories(bool recurse = false) =>
            Directory.GetDirectories(m_Path, "*", recurse ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly).Select(f => new NPath(f)).ToArray();

        public NPath CreateDirectory()
        {
            Directory.CreateDirectory(m_Path);
            return this;
        }

        public NPath CreateDirectory(string directory) => Combine(directory).CreateDirectory();

        public NPath EnsureParentDirectoryExists()
        {
            Parent.CreateDirectory();
            return this;
        }

        public NPath Copy(NPath dest)
        {
            if (DirectoryExists())
            {
                dest.CreateDirectory();
                foreach (var f in Files(true))
                    f.Copy(dest.Combine(f.RelativeTo(this)));
                return dest;
            }
            var target = dest.DirectoryExists() ? dest.Combine(FileName) : dest;
            target.EnsureParentDirectoryExists();
            File.Copy(m_Path, target.m_Path, true);
            return target;
        }

        public void Delete(DeleteMode deleteMode = DeleteMode.Normal)
        {
            try
            {
                if (FileExists()) File.Delete(m_Path);
                else if (DirectoryExists()) Directory.Delete(m_Path, true);
                else throw new InvalidOperationException($"Trying to delete a path that does not exist: {m_Path}");
            }
            catch (IOException) when (deleteMode == DeleteMode.Soft) { }
            catch (UnauthorizedAccessException) when (deleteMode == DeleteMode.Soft) { }
        }

        public NPath DeleteIfExists(DeleteMode deleteMode = DeleteMode.Normal)
        {
            if (Exists()) Delete(deleteMode);
            return this;
        }

        public string ReadAllText() => File.ReadAllText(m_Path);
        public string[] ReadAllLines() => File.ReadAllLines(m_Path);
        public byte[] ReadAllBytes() => File.ReadAllBytes(m_Path);
        public long GetFileSize() => new FileInfo(m_Path).Length;

        public NPath WriteAllText(string contents)
        {
            EnsureParentDirectoryExists();
            File.WriteAllText(m_Path, contents);
            return this;
        }

        public NPath WriteAllBytes(byte[] bytes)
        {
            EnsureParentDirectoryExists();
            File.WriteAllBytes(m_Path, bytes);
            return this;
        }

        public override string ToString() => m_Path;
        /// <summary>
        /// Native gives forward slashes on every platform in this stub, unlike NiceIO, where Native
        /// uses the platform's own separator (backslashes on Windows); only Backward turns the
        /// slashes round here, and Forward falls through to the stored form.
        /// </summary>
        public string ToString(SlashMode slashMode) => slashMode == SlashMode.Backward ? m_Path.Replace('/', '\\') : m_Path;

        public bool Equals(NPath other) => other is not null && m_Path == other.m_Path;
        public override bool Equals(object obj) => obj is NPath p && Equals(p);
        public override int GetHashCode() => m_Path.GetHashCode();
        public int CompareTo(object obj) => string.CompareOrdinal(m_Path, obj?.ToString());
        public static bool operator ==(NPath a, NPath b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(NPath a, NPath b) => !(a == b);
    }

    public enum SlashMode { Native, Forward, Backward }

    public static class Extensions
    {
        public static NPath ToNPath(this string path) => path == null ? null : new NPath(path);
        public static IEnumerable<NPath> ToNPaths(this IEnumerable<string> paths) => paths.Select(p => new NPath(p));
        public static string InQuotes(this IEnumerable<NPath> paths, SlashMode slashMode = SlashMode.Forward) =>
            string.Join(" ", paths.Select(p => "\"" + p.ToString(slashMode) + "\""));
    }
}
