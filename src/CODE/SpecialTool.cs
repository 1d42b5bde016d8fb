/*
 * Static helpers for the rest of the program. Security turns a string into lowercase hex by DES
 * encryption under a caller-given key and a fixed IV, and turns that hex back into the string.
 * FileTool wraps System.IO for folders, text files and binary files. The text writers and ReadFile
 * all use Encoding.Default, so text written by one reads back unchanged through the other. Error
 * handling differs per method: some return false or an empty string, some swallow errors, and
 * others let them propagate.
 */
namespace CODE
{
    public class Security
    {
        /// <summary>
        /// DES needs an 8-byte IV, so this must stay 8 ASCII characters, and Encrypt and Decrypt
        /// must share it.
        /// </summary>
        private static string MyVector = "Daldelor";
        /// <summary>
        /// InKey must encode to exactly 8 ASCII bytes or setting Key throws. WriteLine adds a line
        /// terminator that Decrypt's ReadLine strips. The default PKCS7 padding then fills whole
        /// 8-byte blocks: "abc" plus a two-character terminator is 5 bytes, padded to 8, giving 16
        /// hex digits.
        /// </summary>
        public static string Encrypt(string InData,string InKey)
        {
            System.Security.Cryptography.DESCryptoServiceProvider desp = 
                new System.Security.Cryptography.DESCryptoServiceProvider();
            desp.Key=System.Text.Encoding.ASCII.GetBytes(InKey);
            desp.IV=System.Text.Encoding.ASCII.GetBytes(MyVector);
            System.IO.MemoryStream ms=new System.IO.MemoryStream();
            System.Security.Cryptography.CryptoStream cs=
                new System.Security.Cryptography.CryptoStream(ms,
                    desp.CreateEncryptor(),
                    System.Security.Cryptography.CryptoStreamMode.Write);
            System.IO.StreamWriter sw=new System.IO.StreamWriter(cs);
            sw.WriteLine(InData);
            // Closing the writer flushes through the crypto stream, which writes the final padded
            // block into ms, so ToArray must come after it.
            sw.Close();
            cs.Close();
            byte[] tmp=ms.ToArray();
            ms.Close();

            string Result="";
            for(int i=0;i<tmp.Length;i++)
            {
                // PadLeft keeps every byte at two digits, as Decrypt's fixed slices need: 0x0A
                // gives "a", padded to "0a".
                Result+=System.Convert.ToString(tmp[i],16).PadLeft(2,'0');
            }
            return Result;
        }
        /// <summary>
        /// Only reading errors, such as a padding failure from a wrong key, give an empty string.
        /// Hex parsing and setting the key run outside the try, so a non-hex character or a key
        /// that is not 8 bytes throws to the caller.
        /// </summary>
        public static string Decrypt(string Data,string InKey)
        {
            // Two hex characters per byte, so "0a1f" gives 2 bytes; an odd last character is
            // dropped by the integer division.
            byte[] tmp=new byte[Data.Length/2];
            for(int i=0;i<tmp.Length;i++)
            {
                tmp[i]=System.Convert.ToByte(Data.Substring(i*2,2),16);
            }
            System.Security.Cryptography.DESCryptoServiceProvider desp = 
                new System.Security.Cryptography.DESCryptoServiceProvider();
            desp.Key=System.Text.Encoding.ASCII.GetBytes(InKey);
            desp.IV=System.Text.Encoding.ASCII.GetBytes(MyVector);
            System.IO.MemoryStream ms=new System.IO.MemoryStream(tmp);
            System.Security.Cryptography.CryptoStream cs=
                new System.Security.Cryptography.CryptoStream(ms,
                    desp.CreateDecryptor(),
                    System.Security.Cryptography.CryptoStreamMode.Read);
            System.IO.StreamReader sr=new System.IO.StreamReader(cs);
            string Result="";
            try
            {
                Result=sr.ReadLine();
                sr.Close();
                cs.Close();
                ms.Close();
            }
            catch
            {
                return "";
            }
            return Result;
        }
    }

    class FileTool 
    {

        /// <summary>
        /// Refresh is needed because DirectoryInfo caches Exists from its first check; the result
        /// tells whether the folder exists after the attempt.
        /// </summary>
        public static bool CreatDir(string InPathName) 
        {
            System.IO.DirectoryInfo dirinfo = new System.IO.DirectoryInfo(InPathName);
            if  (!dirinfo.Exists) 
                dirinfo.Create();
            dirinfo.Refresh();
            return dirinfo.Exists;
        }
        /// <summary>
        /// Returns false when the folder is absent or any deletion throws, and in that case some
        /// contents may already be gone. Otherwise it returns true when a fresh check finds the
        /// folder removed.
        /// </summary>
        public static bool DelDir(string InPathName)
        {
            System.IO.DirectoryInfo dirinfo = new System.IO.DirectoryInfo(InPathName);
            if  (dirinfo.Exists) 
            {         
                try
                {
                    DeleteDirectory(InPathName);
                    dirinfo.Refresh();
                    return (!dirinfo.Exists);   
                }
                catch
                {
                    return false;  
                }               
            }
            else
                return false;
        }
        /// <summary>
        /// Deletes depth-first so each folder is empty by the time Directory.Delete runs on it;
        /// exceptions go up to DelDir's catch.
        /// </summary>
        private static bool DeleteDirectory(string InDir)
        {
            bool resultOK = false;
            string[] Files = System.IO.Directory.GetFiles(InDir);
            string[] Dirs = System.IO.Directory.GetDirectories(InDir);  
            //先刪除該目錄下的所有檔案  
            foreach(string Fs in Files)
            {  
                // File.Delete throws on read-only files, hence the reset comes first.
                System.IO.File.SetAttributes(Fs,System.IO.FileAttributes.Normal); //重設檔案為一般  
                System.IO.File.Delete(Fs);  //刪除檔案  
            }  
            //接著遞迴刪除目錄下的所有子目錄  
            foreach(string Ds in Dirs)
            {  
                DeleteDirectory(Ds);  
            }  
            System.IO.Directory.Delete(InDir,false);    //刪除已經為空的目錄  
            return resultOK;
        } 
        public static bool CheckDirExits(string InPathName) 
        {
            System.IO.DirectoryInfo dirinfo = new System.IO.DirectoryInfo(InPathName);
            if  (dirinfo.Exists) 
                return true;
            else
                return false;
        }
        public static void WriteFile(string InPathName,string InData)
        {
            System.IO.FileStream F=new System.IO.FileStream(InPathName, System.IO.FileMode.Create);
            System.IO.StreamWriter sw=new System.IO.StreamWriter(F,System.Text.Encoding.Default);
            sw.Write(InData);
            sw.Flush();
            sw.Close();
        }
        /// <summary>
        /// Append creates a missing file; any exception is swallowed, so the caller never learns of
        /// a failed append.
        /// </summary>
        public static void AddWriteFile(string InPathName,string InData)
        {
            try
            {
            System.IO.FileStream F=new System.IO.FileStream(
                InPathName, System.IO.FileMode.Append);
            System.IO.StreamWriter sw=new System.IO.StreamWriter(F,System.Text.Encoding.Default);
            sw.Write(InData);
            sw.Flush();
            sw.Close();  
            }
            catch
            {
            }
        }
        /// <summary>
        /// A file that cannot be opened yields an empty string, the same as an empty file; errors
        /// after opening still throw.
        /// </summary>
        public static string ReadFile(string InPathName)
        {
            string ReturnData=null;
            System.IO.FileStream F;
			try
			{
				F=new System.IO.FileStream(InPathName, System.IO.FileMode.Open);
			}
			catch(System.Exception)
			{
				return "";
			}
            System.IO.StreamReader SR=new System.IO.StreamReader(F,System.Text.Encoding.Default);
            ReturnData=SR.ReadToEnd();
            SR.Close();
            return ReturnData;
        }
        public static bool DelFile(string InPathName)
        {
            System.IO.FileInfo fileinfo =new System.IO.FileInfo(InPathName);
            if(fileinfo.Exists)
            {
                fileinfo.Delete();
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Writes the raw bytes with no length prefix, so the file holds exactly InData.
        /// </summary>
        public static void WriteBinFile(string InPathName,byte[] InData)
        {
            System.IO.FileStream F=new System.IO.FileStream(InPathName,System.IO.FileMode.Create);
            System.IO.BinaryWriter BWR=new System.IO.BinaryWriter(F);
            BWR.Write(InData);
            BWR.Close();
        }
        public static void AddWriteBinFile(string InPathName,byte[] InData)
        {
            System.IO.FileStream F=new System.IO.FileStream(InPathName,System.IO.FileMode.Append);
            System.IO.BinaryWriter BWR=new System.IO.BinaryWriter(F);
            BWR.Write(InData);
            BWR.Close();
        }
        /// <summary>
        /// Through ref, the caller's variable receives a new array holding the whole file.
        /// </summary>
        public static void ReadBinFile(string InPathName,ref byte[] TmpArr)
        {
            System.IO.FileStream F=new System.IO.FileStream(InPathName,System.IO.FileMode.Open);
            System.IO.BinaryReader BRD=new System.IO.BinaryReader(F);
            TmpArr=BRD.ReadBytes((int)F.Length);
            BRD.Close();
        }
        public static bool CheckFileExits(string InPathName) 
        {
            System.IO.FileInfo fileinfo = new System.IO.FileInfo(InPathName);
            if  (fileinfo.Exists) 
                return true;
            else
                return false;
        }
        public static bool CopyFile(string SrcFile,string DstFile)
        { 
            try 
            { 
                System.IO.File.Copy(SrcFile,DstFile,true);//true 覆蓋既有檔案
                return true;
            } 
            catch ( System.Exception ex ) 
            { 
                
                System.Console.WriteLine(ex.ToString()); 
                return false;
            } 

        }

    }
}
