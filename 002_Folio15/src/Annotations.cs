/*
 * Declares five marker attributes. Their constructors accept strings but store none of them, so an
 * applied attribute carries only its presence, and none of them limits where it may be used.
 */
using System;

internal class EntryAttribute : Attribute
{
	public EntryAttribute () : base ()
	{
		
	}

	public EntryAttribute (string p1) 
	{
		
	}
}

internal class SectionAttribute : Attribute
{
	public SectionAttribute (string p1) : base()
	{

	}

	public SectionAttribute (string p1, string p2) : base()
	{

	}
}

internal class CaptionAttribute : Attribute
{
	public CaptionAttribute (string p1)
	{
	}
}

internal class MultilineAttribute : Attribute
{
	public  MultilineAttribute () : base()
	{
	}
}

internal class SkipAttribute : Attribute
{
	public SkipAttribute () : base()
	{
		
	}
}
