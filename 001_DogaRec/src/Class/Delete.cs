/*
 * Deletes files and directory trees even when they are marked read-only. Directory first strips
 * the read-only flag from the folder, its files and every subfolder by recursion, then deletes the
 * whole tree; File does the same for one file and silently skips a path that does not exist.
 */
using System.IO;

namespace DogaRec.Class
{
    class Delete
    {
        public static void Directory(string dir)
        {
            var dirInfo = new DirectoryInfo(dir);
            // The attributes must all be cleared before Delete(true) walks the tree.
            RemoveReadonlyAttribute(dirInfo);
            dirInfo.Delete(true);
        }

        public static void RemoveReadonlyAttribute(DirectoryInfo dirInfo)
        {
            //基のディレクトリが読み取り専用なら、読み取り専用を解除
            if ((dirInfo.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                dirInfo.Attributes = FileAttributes.Normal;

            //格納されているファイルがすべて読み取り専用かどうかわからないため、すべてのファイルで解除を行う
            foreach (FileInfo fi in dirInfo.GetFiles())
                if ((fi.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                    fi.Attributes = FileAttributes.Normal;

            //再帰をつかって、すべてのディレクトリでも同様に読み取り専用を解除
            foreach (DirectoryInfo di in dirInfo.GetDirectories())
                RemoveReadonlyAttribute(di);
        }

        public static void File(string stFilePath)
        {
            FileInfo fi = new FileInfo(stFilePath);
            //ファイルが存在したら削除
            if (fi.Exists)
            {
                // Setting Normal replaces every attribute on the file, not only ReadOnly.
                if ((fi.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                    fi.Attributes = FileAttributes.Normal;
                fi.Delete();
            }
        }
    }
}
