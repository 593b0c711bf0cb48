/*
 * Holds one enumeration definition (tag index, name and members) and reports variables of that
 * type. Build passes the entry's name, the enum name, type, address and first initial value, or
 * null when there is none, to OnEnumeration.
 */
using System;
using System.Collections.Specialized;

namespace Obtanix.ObjectFile.Coff
{
	public class EnumDefinition
	{
		public int TagIndex
		{
			get
			{
				return _tagIndex;
			}
			
		}
		public string Name
		{
			get
			{
				return _name;
			}
			
		}
		public ListDictionary Members
		{
			get
			{
				return _members;
			}
			
		}
		private ListDictionary _members;
		private int _tagIndex;
		
		private const int AccessType = 2;
		private string _name;
		
		public EnumDefinition(string name, ListDictionary members, int tagIndex)
		{
            _name = name;
			_members = members;
			_tagIndex = tagIndex;
		}
		
		public void  Build(SymbolTableEntry entry, IObjectFileParserListener listener)
		{
			string initVal = null;
			if (null != entry.InitialValues && 0 != entry.InitialValues.Length)
			{
				initVal = entry.InitialValues[0];
			}
			listener.OnEnumeration(entry.Name, _name, entry.Type, entry.Value, initVal);
		}
	}
}
