using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Text;

namespace LorsaRix.MelveRio
{
  /// <summary>
  /// Simple licensing class.
  /// 
  /// Create a public GUID for your project and add it to to assemblyinfo.cs. Then do this:
  ///
  /// Create a license generator using your EXE file path like this:
  /// SimpleLicense lic = new SimpleLicense(exeFile, keyFile);
  /// lic.FromString(someuserinput);
  ///   Tests if someuserinput is good for the application.
  /// lic.FromFile();
  ///   Tests if the content of the license file is good for the application.
  /// lic.Generate(name);
  ///   Creates a license key from a username or something like that.
  /// lic.Save();
  ///   Saves license key to a file.
  /// lic.Delete();
  ///   Deletes the license key file from the disk.
  /// lic.BlackList
  ///   List of blacklisted (forbidden) users.
  /// </summary>
  public class SimpleLicense
  {
    private readonly byte[] key;
    private readonly byte[] iv;

    #region Properties
    public string LicenseFile { get; }
    public string ExePath { get; }

    /// <summary>
    /// Last license key tested.
    /// </summary>
    public string LicenseKey { get; private set; }

    /// <summary>
    /// Last licensee verified.
    /// </summary>
    public string Licensee { get; private set; }

    /// <summary>
    /// Last license was OK?
    /// </summary>
    public bool IsValid { get; private set; }

    /// <summary>
    /// User is ok but not yet trusted
    /// </summary>
    public bool IsGreyListed { get; private set; }

    /// <summary>
    /// List of blacklisted licensees.
    /// </summary>
    public List<string> BlackList { get; } = new List<string>();

    /// <summary>
    /// List of greylisted licensees.
    /// </summary>
    public List<string> GreyList { get; } = new List<string>();
    #endregion Properties

    /// <summary>
    /// Load an ExE file and extract encryption information.
    /// </summary>
    /// <param name="exeFile">Full path to our EXE file</param>
    /// <param name="keyFile">Full path where the LicenseKey file is located on this computer</param>
    public SimpleLicense(string exeFile, string keyFile)
    {
      if (!File.Exists(exeFile))
        throw new FileNotFoundException("Can not find " + exeFile);
      ExePath = exeFile;

      Assembly ver = Assembly.LoadFile(ExePath);

      LicenseFile = keyFile;
      string pat = Path.GetDirectoryName(LicenseFile);
      if (pat == null)
      {
        throw new InvalidOperationException("Invalid license file path: " + LicenseFile);
      }
      if (!Directory.Exists(pat)) Directory.CreateDirectory(pat);

      try
      {
        object[] adblid = ver.GetCustomAttributes(typeof(GuidAttribute), true);
        iv = new Guid(((GuidAttribute)adblid[0]).Value).ToByteArray();
      }
      catch
      {
        throw new InvalidOperationException("Can not find application GUID in " + ExePath);
      }

      int keySize;
      using (TripleDESCryptoServiceProvider des = new TripleDESCryptoServiceProvider())
        keySize = des.KeySize / 8;

      string baseName = Path.GetFileNameWithoutExtension(ExePath);
      if (string.IsNullOrEmpty(baseName)) throw new InvalidOperationException("Can not extract filename from " + ExePath);
      byte[] nameBytes = new UTF8Encoding().GetBytes(baseName + (keySize % baseName.Length == 0 ? "," : ""));
      key = new byte[keySize];
      for (int i = 0; i < key.Length; i++) key[i] = nameBytes[i % nameBytes.Length];
      Clear();
    }

    private void Clear() { LicenseKey = Licensee = ""; IsValid = false; }

    private static string CalcMD5(string input)
    {
      using (MD5 md5 = MD5.Create())
        return Convert.ToBase64String(
          md5.ComputeHash(Encoding.UTF8.GetBytes(input)));
    }

    public bool FromString(string cont)
    {
      Clear();

      if (string.IsNullOrEmpty(cont)) return false;
      int pos = cont.IndexOf("-", StringComparison.Ordinal);
      if (pos == -1) return false;
      try
      {
        MemoryStream asd = new MemoryStream(Convert.FromBase64String(cont.Substring(0, pos)));
        using (TripleDESCryptoServiceProvider des = new TripleDESCryptoServiceProvider())
        using (CryptoStream encStream = new CryptoStream(asd, des.CreateDecryptor(key, iv), CryptoStreamMode.Read))
        {
          byte[] ms = new byte[asd.Length];
          encStream.ReadAtLeast(ms, ms.Length, false);
          string teszt = Encoding.UTF8.GetString(ms);
          int end = teszt.IndexOf('\0');
          teszt = teszt.Substring(0, end);
          if (CalcMD5(teszt) == cont.Substring(pos + 1, cont.Length - pos - 1))
          {
            //black list
            if (BlackList.Contains(teszt)) return false;

            IsGreyListed = false;
            LicenseKey = cont;
            Licensee = teszt;
            IsValid = true;
            return true;
          }
        }
        
        return false;
      }
      catch
      {
        return false;
      }
    }

    public bool FromFile()
    {
      Clear();

      string cont;
      try
      {
        using (StreamReader fs = new StreamReader(LicenseFile))
          cont = fs.ReadToEnd();
      }
      catch
      {
        return false;
      }

      return FromString(cont);

    }

    public bool Generate(string name)
    {
      Clear();
      if (string.IsNullOrEmpty(name)) return false;

      try
      {
        MemoryStream encdata = new MemoryStream();
        using (TripleDESCryptoServiceProvider des = new TripleDESCryptoServiceProvider())
        using (CryptoStream encStream = new CryptoStream(encdata, des.CreateEncryptor(key, iv), CryptoStreamMode.Write))
        {
          byte[] nameBytes = Encoding.UTF8.GetBytes(name);
          encStream.Write(nameBytes, 0, nameBytes.Length);
          encStream.FlushFinalBlock();
          LicenseKey = Convert.ToBase64String(encdata.ToArray()) + "-" + CalcMD5(name);
          Licensee = "";
          IsValid = true;
        }

        return true;
      }
      catch
      {
        return false;
      }
    }

    public bool Save()
    {
      try
      {
        using (StreamWriter sw = new StreamWriter(LicenseFile))
          sw.Write(LicenseKey);
        return true;
      }
      catch
      {
        return false;
      }
    }

    public bool Delete()
    {
      try
      {
        if (File.Exists(LicenseFile))
        {
          File.Delete(LicenseFile);
        }

        Clear();
        return true;
      }
      catch
      {
        return false;
      }
    }
  }
}
