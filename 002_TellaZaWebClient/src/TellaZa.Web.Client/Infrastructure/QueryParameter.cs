/*
 * Holds one query-string name with any number of text values; Value is a single-value view whose
 * setter replaces Values with one element.
 */
using System.Diagnostics.CodeAnalysis;

namespace TellaZa.Web.Client.Infrastructure;

public class QueryParameter
{
	public required string Name { get; set; }
	public string Value
	{
		get
		{
			// The getter throws unless exactly one value exists, for example for an empty list or
			// for ["1","2"].
			if (!Values.Any()) throw new Exception($"QueryParameter '{Name}' contains no values");
			if (Values.Count() != 1) throw new Exception($"Cannot retrieve single value for '{Name}'; it contains multiple values");
			return Values.First();
		}
		set
		{
			Values = [value];
		}
	}
	public IEnumerable<string> Values { get; set; } = [];

	[SetsRequiredMembers]
	public QueryParameter(string name, IEnumerable<string> values)
	{
		Name = name;
		Values = values;
	}
	[SetsRequiredMembers]
	public QueryParameter(string name, string value)
	{
		Name = name;
		Value = value;
	}
	[SetsRequiredMembers]
	public QueryParameter(string name, IEnumerable<int> values)
	{
		Name = name;
		// Select is deferred, so the strings are produced each time Values is enumerated.
		Values = values.Select(v => v.ToString());
	}
	[SetsRequiredMembers]
	public QueryParameter(string name, int value)
	{
		Name = name;
		Value = value.ToString();
	}
}
