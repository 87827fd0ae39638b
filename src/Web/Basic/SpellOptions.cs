/*
 * Bit flags that can be combined; each member uses its own bit.
 */
using System;
namespace DocSharer.Web.Basic
{
	[Flags]
	public enum SpellOptions : int
	{
		FirstLetterOnly = 1,
		TranslateUnknowWordToInterrogation = 2,
		EnableUnicodeLetter = 4,
		FirstLetterUpper = 16,
	}
}
