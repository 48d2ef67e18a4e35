/*
 * Builds a self-extracting installer on the desktop. The current settings are serialized to a temp
 * file and packed into a zip package together with the program binaries and two bin subfolders.
 * The package is then appended to a copy of the starter executable behind a marker, followed by a
 * length field. Each temp file is deleted once its content has moved into the next stage.
 */
using System;
using System.IO;
using System.IO.Packaging;
using System.Text.RegularExpressions;

namespace SEPAmacher
{
    class OfflineInstaller
    {
        #region private methods

        /// <summary>
        /// Stores one file as a package part with a generic binary content type and the fastest
        /// compression; a part name that already exists makes CreatePart throw.
        /// </summary>
        void addFile(Package package, String filePath, String packagePath)
        {
            Uri uri = PackUriHelper.CreatePartUri(new Uri(packagePath, UriKind.Relative));
            PackagePart part = package.CreatePart(uri, "application/octet-stream", CompressionOption.SuperFast);

            using (FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                fileStream.CopyTo(part.GetStream());
            }
        }

        /// <summary>
        /// Adds the files of dirPath, then recurses into each subdirectory. packageDir must end
        /// with a backslash because names are appended directly, so bin\GUI\ with subfolder img
        /// gives bin\GUI\img\.
        /// </summary>
        void addDirectory(Package package, String dirPath, String packageDir)
        {

            String[] files = Directory.GetFiles(dirPath);
            foreach (String file in files)
            {
                FileInfo fi = new FileInfo(file);
                addFile(package, file, packageDir + fi.Name);
            }
            String[] dirs = Directory.GetDirectories(dirPath);
            foreach (String dir in dirs)
            {
                DirectoryInfo di = new DirectoryInfo(dir);
                addDirectory(package, dir, packageDir + di.Name + "\\");
            }
        }

        void createInstallerPackage(String dest, OfflineInstallerSettings ois)
        {
            String instpath = SEPASettings.InstallFolder + "\\";
            String settingsPathTmpFile = SEPASettings.TempPath + "/~ois.settings";

            // The settings file is rewritten fresh before packing and removed again after the
            // package is closed.
            File.Delete(settingsPathTmpFile);
            ois.saveTo(settingsPathTmpFile);

            using (Package zipPackage = Package.Open(dest, FileMode.OpenOrCreate))
            {
                addFile(zipPackage, instpath + "bin\\SEPAmacherKrn.exe", "bin\\SEPAmacherKrn.exe");
                addFile(zipPackage, instpath + "bin\\Interop.Excel.dll", "bin\\Interop.Excel.dll");
                addFile(zipPackage, instpath + "bin\\blz.txt", "bin\\blz.txt");
                addFile(zipPackage, instpath + "SEPAmacher.exe", "SEPAmacher.exe");
                addFile(zipPackage, settingsPathTmpFile, "settings.dat");

                addDirectory(zipPackage, instpath + "bin\\GUI\\", "bin\\GUI\\");
                addDirectory(zipPackage, instpath + "bin\\GUIlibs\\", "bin\\GUIlibs\\");
            }

            File.Delete(settingsPathTmpFile);
        }        
        #endregion

        #region public methods

        public String CreateOnDesktop(OfflineInstallerSettings ois, String version)
        {
            String resName = "";
            if (ois.Institution.Length > 0)
            {
                // Strips characters not allowed in file names and whitespace, then keeps at most
                // eight characters: Stadt Bank Nord becomes StadtBan, giving SetupSEPAmacher plus
                // version plus _StadtBan.
                resName = Regex.Replace(ois.Institution, "[/\\\\?*|:<>\"\\s]{1,8}", "");
                if (resName.Length > 8)
                    resName = resName.Substring(0, 8);
                resName = "SetupSEPAmacher" + version + "_" + resName;
            }
            else
            {
                resName = "SetupSEPAmacher" + version;
            }

            String ois_zip_Path = SEPASettings.GetTempPathSafe() + "/~SEPAInstaller.zwipk";
            // Removing an old package first matters, because Open with OpenOrCreate would
            // otherwise reopen the existing one.
            File.Delete(ois_zip_Path);
            createInstallerPackage(ois_zip_Path, ois);

            // create Exe file
            string instDest = System.Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory) + "/" + resName + ".exe";
            File.Delete(instDest);
            File.Copy(SEPASettings.StarterInstallPath, instDest);

            using (FileStream fs = new FileStream(instDest, FileMode.Append))
            {
                String marker = "####SEPAINSTALLER####";
                using (BinaryWriter bw = new BinaryWriter(fs))
                {
                    bw.Write(marker);

                    using (FileStream fileStream = new FileStream(ois_zip_Path, FileMode.Open))
                    {
                        fileStream.CopyTo(fs);
                    }
                    FileInfo fi = new FileInfo(ois_zip_Path);
                    // BinaryWriter prefixes the string with a one-byte length before its 21 ASCII
                    // characters, so the count is the package length plus 22; the 8-byte Int64
                    // follows as the file's last bytes.
                    Int64 writtenBytes = fi.Length + marker.Length + 1 ;
                    bw.Write(writtenBytes);
                }
            }
            File.Delete(ois_zip_Path);

            // Only the file name is returned, not the desktop path.
            return resName + ".exe";
        }
        #endregion
    }
}
