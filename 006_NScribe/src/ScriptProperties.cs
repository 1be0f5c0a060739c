/*
 * Reads one script's properties straight from a native SCRIPT_PROPERTIES record through a pointer
 * and exposes its packed bits as properties. Every value is decoded on each get from two 32-bit
 * words. The first word carries the language id, eight flags and the character set, and the second
 * carries five more flags.
 */
using System.Security;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Globalization;

namespace NScribe
{
	public class ScriptProperties
	{
		/// <summary>
		/// Holding the owning array keeps it reachable for as long as this wrapper is.
		/// </summary>
		internal ScriptPropertiesArray owner;
		internal unsafe SCRIPT_PROPERTIES* properties;

		unsafe public CultureInfo Langid
		{
			// The low 16 bits of the first word hold the language id; 0 (neutral) is the invariant culture.
			get {int id = (int)(*(uint*)properties & 0xFFFF); return id == 0 ? CultureInfo.InvariantCulture : System.Globalization.CultureInfo.GetCultureInfo(id);}}
		unsafe public bool Numeric {get {return (*(uint*)properties & 0x00010000)!=0;}}
		unsafe public bool Complex {get {return (*(uint*)properties & 0x00020000)!=0;}}
		unsafe public bool NeedsWordBreaking {get {return (*(uint*)properties & 0x00040000)!=0;}}
		unsafe public bool NeedsCaretInfo {get {return (*(uint*)properties & 0x00080000)!=0;}}
		/// <summary>
		/// Bits 20 to 27 of the first word: a word of 0x00B30000 shifts to 0x0B, giving CharSet 11,
		/// while its bits 16 and 17 separately set Numeric and Complex.
		/// </summary>
		unsafe public CharSet CharSet {get {return (CharSet)(byte)(*(uint*)properties >> 20);}}
		unsafe public bool Control {get {return (*(uint*)properties & 0x10000000)!=0;}}
		unsafe public bool PrivateUseArea {get {return (*(uint*)properties & 0x20000000)!=0;}}
		unsafe public bool NeedsCharacterJustify {get {return (*(uint*)properties & 0x40000000)!=0;}}
		unsafe public bool InvalidGlyph {get {return (*(uint*)properties & 0x80000000)!=0;}}
		/// <summary>
		/// These flags sit in the second 32-bit word, reached by stepping the pointer one uint
		/// forward.
		/// </summary>
		unsafe public bool InvalidLogAttr {get {return (*((uint*)properties + 1) & 0x00000001)!=0;}}
		unsafe public bool CDM {get {return (*((uint*)properties + 1) & 0x00000002)!=0;}}
		unsafe public bool AmbiguousCharSet {get {return (*((uint*)properties + 1) & 0x00000004)!=0;}}
		unsafe public bool ClusterSizeVaries {get {return (*((uint*)properties + 1) & 0x00000008)!=0;}}
		unsafe public bool RejectInvalid {get {return (*((uint*)properties + 1) & 0x00000010)!=0;}}
		
		internal unsafe ScriptProperties(ScriptPropertiesArray owner, SCRIPT_PROPERTIES * properties)
		{
			this.properties = properties;
			this.owner = owner;
		}
		internal unsafe SCRIPT_PROPERTIES* Value {get {return properties;}}
	}
}
