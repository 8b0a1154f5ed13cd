// Stand-in for the UnifiedIO library's File and Directory: plain System.IO on the paths the callers give.
using System.IO;

namespace UnifiedIO {
    public static class File {
        public static bool Exists(string path) {
            return System.IO.File.Exists(path);
        }

        public static void Delete(string path) {
            System.IO.File.Delete(path);
        }

        public static void CreateEmpty(string path) {
            System.IO.File.Create(path).Dispose();
        }

        public static Stream GetWriteStream(string path) {
            return new FileStream(path, FileMode.Create, FileAccess.Write);
        }

        public static void Move(string sourcePath, string destinationPath) {
            System.IO.File.Move(sourcePath, destinationPath);
        }
    }

    public static class Directory {
        public static bool Exists(string path) {
            return System.IO.Directory.Exists(path);
        }

        public static void Create(string path) {
            System.IO.Directory.CreateDirectory(path);
        }
    }
}
