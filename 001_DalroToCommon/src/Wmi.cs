/*
 * Declares flag and option enums for DCOM access rights, SQL authentication mode and WMI namespace
 * access rights.
 */
using System;

namespace DalroTo.Common
{
	[Flags]
	public enum DComAccessRights
	{
		COM_RIGHTS_EXECUTE = 0x00000001,
		COM_RIGHTS_EXECUTE_LOCAL = 0x00000002,
		COM_RIGHTS_EXECUTE_REMOTE = 0x00000004,
		COM_RIGHTS_ACTIVATE_LOCAL = 0x00000008,
		COM_RIGHTS_ACTIVATE_REMOTE = 0x00000010,
	}

	[Serializable]
	public enum SqlAuthenticationMode
	{
		None = 0,
		Win = 1,
		Sql = 2,
	}

	/// <summary>
	/// The low bits hold WMI-specific rights and two bits sit at 0x20000 and 0x40000; for example,
	/// WBEM_ENABLE | WBEM_REMOTE_ACCESS is 0x21.
	/// </summary>
	[Flags]
	public enum WmiNamespaceAccessRights
	{
		WBEM_ENABLE = 0x00000001,
		WBEM_METHOD_EXECUTE = 0x00000002,
		WBEM_FULL_WRITE_REP = 0x00000004,
		WBEM_PARTIAL_WRITE_REP = 0x00000008,
		WBEM_WRITE_PROVIDER = 0x00000010,
		WBEM_REMOTE_ACCESS = 0x00000020,
		READ_CONTROL = 0x00020000,
		WRITE_DAC = 0x00040000,
	}
}
