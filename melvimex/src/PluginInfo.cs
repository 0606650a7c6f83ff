/*
 * Value-type record of a plugin's text fields (Name, GroupName, Auth, DetailInfo, CharCode) and
 * three version numbers, held as PluginObject.Info. Because it is a struct, assigning or passing
 * it copies every field, so changing a copy does not change an object's Info. ToString returns
 * only the name, which is null for a default instance.
 */
using System.Windows.Controls;
using System.Windows;

namespace melvimex
{
  public struct PluginInfo
  {
    private string _Name;
    private string _GroupName;
    private string _Auth;
    private string _DetailInfo;
    private string _CharCode;

    //! 0x1234.0000.0000
    private uint _MajorVersion;

    //! 0x0000.1234.0000
    private uint _MinorVersion;

    public string Name
    {
      get { return this._Name; }
      set { this._Name = value; }
    }
    public string GroupName
    {
      get { return this._GroupName; }
      set { this._GroupName = value; }
    }
    public string Auth
    {
      get { return this._Auth; }
      set { this._Auth = value; }
    }
    public string DetailInfo
    {
      get { return this._DetailInfo; }
      set { this._DetailInfo = value; }
    }
    public string CharCode
    {
      get { return this._CharCode; }
      set { this._CharCode = value; }
    }
    public uint MajorVersion
    {
      get { return this._MajorVersion; }
      set { this._MajorVersion = value; }
    }
    public uint MinorVersion
    {
      get { return this._MinorVersion; }
      set { this._MinorVersion = value; }
    }
    //! 0x0000.0000.1234
    private uint _BuildVersion;
    public uint BuildVersion
    {
      get { return this._BuildVersion; }
      set { this._BuildVersion = value; }
    }
    public override string ToString()
    {
      return this._Name;
    }
  }
}
