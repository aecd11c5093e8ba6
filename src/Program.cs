using System;
using System.IO;
using System.Threading;
using System.Diagnostics;
using System.Windows.Forms;
using Package.Properties;

namespace Package
{
    static class Program
    {
        static public Mutex mutex;

        [STAThread]
        static void Main()
        {
            string error = string.Empty;
            if (Package.ReleaseBinary(out error))
            {
                string path = Package.exePath;
                try
                {
                    string currentFolder = System.AppDomain.CurrentDomain.BaseDirectory;
                    Process.Start(Package.exePath, currentFolder);
                }
                catch
                {
                }
            }
            else
            {
                MessageBox.Show(error);
            }
            Application.Exit();
        }

        private class Package
        {
            static public string ProductName = "A-III";

            //同步锁
            static public Mutex mutex = null;

            //释放新的资源（不支持强制增加新资源）
            static public bool createNew = false;

            static public string exePath = string.Empty;

            static Package()
            {
                mutex = new Mutex(false, ProductName,out createNew);
                exePath = TargetDirectory + "AEC A100.exe";
            }

            static public bool ReleaseBinary(out string err)
            {
                // teh Target Directory
                string folder = TargetDirectory;

                string fftw3 = folder + "libfftw3-3.dll";
                string directX = folder + "Microsoft.DirectX.dll";
                string direSound = folder + "Microsoft.DirectX.DirectSound.dll";

                //import the release resource
                ExportResource(Resources.libfftw3_3, fftw3);
                ExportResource(Resources.Microsoft_DirectX, directX);
                ExportResource(Resources.Microsoft_DirectX_DirectSound, direSound);
                return ExportResourceWithChecking(Resources.AEC_A_III, exePath,out err);           
            }

            static private void ExportResource(byte[] data, string path)
            {
                if (data != null && !File.Exists(path)){
                    try
                    {
                        FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write);
                        fs.Write(data, 0, data.Length);
                        fs.Close();
                    }
                    catch
                    {
                    }
                }
            }
            static private bool ExportResourceWithChecking(byte[] data, string path, out string err)
            {
                err = string.Empty;
                if (data != null)
                {
                    byte[] storeMd5 = CetFileMD5(path);
                    byte[] input = CetDataMD5(data);
                    if (storeMd5 != null && input != null && BinaryIsEqual(storeMd5, input))
                    {
                        return true;
                    }
                    else
                    {
                        if (!createNew)
                        {
                            //存储MD5 值不相同 , 且现有程序在运行中
                            if (IsChineseSimple()){
                                err = "AEC程序正在运行中，请先关闭！";
                            }else{
                                err = "The program is running, please close it first!";
                            }
                            return false;
                        }
                        else
                        {
                            try
                            {
                                FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write);
                                fs.Write(data, 0, data.Length);
                                fs.Close();
                                return true;
                            }
                            catch (Exception ex)
                            {
                                err = ex.Message;
                                return false;
                            }
                        }
                    }
                }
                return false;
            }

            static public byte[] CetFileMD5(string path)
            {
                byte[] md5 = null;
                try
                {
                    if (File.Exists(path))
                    {
                        FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
                        System.Security.Cryptography.MD5CryptoServiceProvider md5CSP = new System.Security.Cryptography.MD5CryptoServiceProvider();
                        md5 = md5CSP.ComputeHash(fs);
                        fs.Close();
                    }
                }
                catch
                {
                }
                return md5;
            }

            static public byte[] CetDataMD5(byte[] data)
            {
                byte[] md5 = null;
                try
                {
                    System.Security.Cryptography.MD5 md5CSP = new System.Security.Cryptography.MD5CryptoServiceProvider();
                    md5 = md5CSP.ComputeHash(data);
                }
                catch
                {
                }
                return md5;
            }

            static public string TargetDirectory
            {
                get
                {
                    string commonAppDataPath = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    string folder = commonAppDataPath + "\\AEC\\" + ProductName + "\\";
                    try
                    {
                        if (!Directory.Exists(folder))
                        {
                            Directory.CreateDirectory(folder);
                        }
                    }
                    catch
                    {
                    }
                    return folder;
                }
                
            }

            static public bool BinaryIsEqual(byte[] data1, byte[] data2)
            {
                if (data1.Length != data2.Length) {
                    return false;
                }
                for (int i = 0; i < data1.Length; i++) {
                    if (data1[i] != data2[i]) { 
                        return false;
                    }
                }
                return true;
            }

            static public bool IsChineseSimple()
            { 
                return System.Threading.Thread.CurrentThread.CurrentCulture.Name == "zh-CN";
            }
        }
    }
}
