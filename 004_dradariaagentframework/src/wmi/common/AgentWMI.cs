/*
 * Registry and data-type enums for WMI work. RegHive holds the standard predefined key handles,
 * and RegType holds the Win32 value type codes.
 */
namespace dradaria.agent.framework.wmi.common
{
	using System;
	using System.Collections.Generic;
	using System.Management;


	#region Enumerations

	/// <summary>
	/// Numbered 0 to 4 in a different order from RegHive, so casting one to the other does not map
	/// the keys.
	/// </summary>
	public enum WMIRegistryKey
	{
		LocalMachine,
		ClassRoot,
		CurrentUser,
		User,
		CurrentConfig
	}

	public enum RegHive : uint
	{
		HKEY_CLASSES_ROOT = 0x80000000,
		HKEY_CURRENT_USER = 0x80000001,
		HKEY_LOCAL_MACHINE = 0x80000002,
		HKEY_USERS = 0x80000003,
		HKEY_CURRENT_CONFIG = 0x80000005
	}

	public enum RegType
	{
		REG_SZ = 1,
		REG_EXPAND_SZ = 2,
		REG_BINARY = 3,
		REG_DWORD = 4,
		REG_MULTI_SZ = 7
	}

	public enum AgentDataType : int
	{
		NotSupported,
		Null,
		Percentage,
		Range,
		Boolean,
		List,
		Compare,
		String,
		StringArray,
		Timestamp,
		Int8,
		Uint8,
		Int16,
		Uint16,
		Int32,
		Uint32,
		Int64,
		Uint64,
		Float,
		Double
	}

	#endregion

}
