/*
 * Finds an INI file by name and reads string values from it through the Win32
 * GetPrivateProfileString call. The search tries the current directory, then its parent, then its
 * grandparent, and keeps the first path that exists. If none exists, the constructor throws, and
 * the message names the last path tried.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.IO;

namespace Fennedor.Common.Util
{
/// <summary>
/// The FennedorIniFile reads an ini application configuration file
/// </summary>
public class FennedorIniFile
{
	private string iniFile;
	
	[DllImport("kernel32")]
	static extern long WritePrivateProfileString(string Section,
		string Key, string Value, string FilePath);
 
	[DllImport("kernel32")]
	static extern int GetPrivateProfileString(string Section, string Key,
		string Default, StringBuilder RetVal, int Size, string FilePath);

	public FennedorIniFile(string iniFileName)
	{
		DirectoryInfo dirInfo = new DirectoryInfo(Environment.CurrentDirectory);
		string fileName = Path.Combine(dirInfo.FullName, iniFileName);
		// Parent is null at a drive root, so the search stops there with the not-found message.
		if(!File.Exists(fileName) && dirInfo.Parent != null)
		{
			fileName = Path.Combine(dirInfo.Parent.FullName, iniFileName);
		}
		if(!File.Exists(fileName) && dirInfo.Parent != null && dirInfo.Parent.Parent != null)
		{
			fileName = Path.Combine(dirInfo.Parent.Parent.FullName, iniFileName);
		}
		if(!File.Exists(fileName))
		{
			throw new Exception("Fennedor INI File " + fileName + " not found");
		}
		iniFile = fileName;
	}

	/// <summary>
	/// Values are read into a 255-character buffer, so longer values come back cut short. A missing
	/// section or key yields the empty default string.
	/// </summary>
	public string Read(string section, string key)
	{
		StringBuilder sb = new StringBuilder(255);
		int i = GetPrivateProfileString(section, key, "", sb, 255, iniFile);
		return sb.ToString();
	}
}
}
