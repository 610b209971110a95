/*
 * Attribute carrying one read-only URL string, set at construction.
 */
using System;

namespace LORRAVIA
{
	public class URLAttribute : Attribute
	{
		public readonly string URL;

		public URLAttribute(string url)
		{
			URL = url;
		}
	}
}
