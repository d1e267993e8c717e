/*
 * Interfaces for non-generic list and dictionary wrappers, each exposing the collection it wraps
 * as a plain object.
 */
using System.Collections;
using System.Collections.Generic;

namespace Newtonsoft.Json.Utilities
{
	internal interface IWrappedList : IList
	{
		object UnderlyingList { get; }
	}

	internal interface IWrappedCollection : IList
	{
		object UnderlyingCollection { get; }
	}

	internal interface IWrappedDictionary : IDictionary
	{
		object UnderlyingDictionary { get; }
	}
}
