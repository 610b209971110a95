/*
 * Provides a dictionary that maps string keys to values of any object type.
 */
using System.Collections.Generic;

namespace LORRAVIA.CommonCode.Themes
{
	public interface IStringKeyLookupProvider
	{
		IDictionary<string, object> lookup { get; }
	}
}
