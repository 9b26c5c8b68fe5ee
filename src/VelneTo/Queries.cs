/*
 * Runs filter queries over the elements held by a Database and stores each matching list as a
 * numbered result. The stored results can then be read back by id, combined, subtracted or reused
 * inside later queries. A request string is split into terms, each term filters the location's
 * elements, and the terms are intersected. Optional random non-matching extras are added, and the
 * list is shuffled. Every result lives in the static global instance, whose AddNewQueryResult
 * hands out the id that the static methods return and that GetQueryCount and GetQueryElement take.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using B83.ExpressionParser;


namespace VelneTo
{
	/// <summary>
	/// Holds QueryResult entries only; the static members work on the shared global instance.
	/// </summary>
	public class Queries : EnumerableDatabase
	{
		/// <summary>
		/// Reserved term paths that QueryRequestList handles itself instead of reading them as
		/// attribute names.
		/// </summary>
		const string INAPPROPRIATE_TAG = "inappropriate";
		const string REQUEST_TAG = "request";
		const string ID_TAG = "id";
		const string ALL_TAG = "all";
		/// <summary>
		/// Prefix put before every attribute term path, so the term "age=5" reads the element path
		/// "attributes.age".
		/// </summary>
		const string ATTRIBUTE_PATH = "attributes.";

		public Queries(string _name):base(_name, null)
		{

		}

		/// <summary>
		/// Stored list of query matches, looked up by the id that AddNewQueryResult returns.
		/// </summary>
		public class QueryResult : EnumerableDatabase
		{
			public QueryResult() : base ("queryResult", null)
			{

			}

			public int GetElementCount()
			{
				return GetCount();
			}

			/// <summary>
			/// Returns the key of the entry at the given position, or 0 when that key is zero or
			/// negative.
			/// </summary>
			public int GetElementId(int _iterator)
			{
				int key = Iterate(_iterator).Key;
				if (key > 0)
				{
					return key;
				}
				return 0;
			}
		}	

		/// <summary>
		/// Typed result whose constructor copies each list item in order through AddInternal.
		/// </summary>
		public class QueryResult<T> : QueryResult where T : DataElement
		{			
			public QueryResult(List<T> _elements)
			{
				foreach (T elem in _elements)
				{
					AddElement(elem);
				}
			}

			public void AddElement(T _element)
			{
				AddInternal(_element);
			}
		}


		private class Request
		{
			public string path;
			public object value;
			public Comparator comparator;

			public Request(string _path, object _value, Comparator _comparator)
			{
				this.path = _path;
				this.value = _value;
				this.comparator = _comparator;
			}

			/// <summary>
			/// Splits on '&amp;' into terms and then splits each term on its operator. For example
			/// "age=5&amp;visible" gives path "age" with the string value "5", and path "visible"
			/// with the bool value true and the "=" comparator. Only the outer whitespace of a term
			/// is trimmed, so spaces next to the operator stay in the path and value.
			/// </summary>
			public static List<Request> ParseRequestsFromString(string _request)
			{
				string [] requests = _request.Split('&');
				List<Request> returnValue = new List<Request>(requests.Length);
				string comparatorKey = null;

				for (int i = 0; i < requests.Length; i++)
				{ 					
					// The first operator key found in the term wins, so dictionary order decides
					// between overlapping keys such as "=" and "!=". comparatorKey is reset per term, so a term
					// with no operator compares with "=".
					comparatorKey = null;
					foreach (KeyValuePair<string, Comparator> compareOp in ComparatorsOp.comparators)
					{
						if (requests[i].Contains(compareOp.Key))
						{
							comparatorKey = compareOp.Key;
							break;
						}
					}

					if (comparatorKey == null)
					{
						comparatorKey = "=";
					}

					string [] currentRequest = requests[i].Trim().Split(new[]{comparatorKey}, StringSplitOptions.RemoveEmptyEntries);
					object requestValue;

					if (currentRequest.Length > 1)
					{							
						requestValue = currentRequest[1];
					}				
					else
					{
						requestValue = true;
					}
					returnValue.Add( 
						new Request(currentRequest[0], requestValue, ComparatorsOp.comparators[comparatorKey]));
				}
				return returnValue;
			}
		}

		/// <summary>
		/// Runs the query, stores the matches and returns their id; the match count comes back
		/// through _queryCount.
		/// </summary>
		public static int NewQuery(Database _location, string _request, out int _queryCount)
		{
			int queryId;
			List<AttributeDatabase> inappropriateResults;
			List<AttributeDatabase> result = NewQuery_Internal(_location, Request.ParseRequestsFromString(_request), out queryId, out inappropriateResults);
			_queryCount = result.Count;

			return queryId;
		}

		/// <summary>
		/// Same as NewQuery, but hands back the matches and the randomly added extras. The extras
		/// list stays null when no "inappropriate" term added any.
		/// </summary>
		public static int NewQuery_Advanced(Database _location, string _request, out List<AttributeDatabase> _results, out List<AttributeDatabase> _inappropriateResults)
		{
			int queryId;
			_results = NewQuery_Internal(_location, Request.ParseRequestsFromString(_request), out queryId, out _inappropriateResults);
			return queryId;
		}

		/// <summary>
		/// Keeps each location element for which QueryHelper.Evaluate&lt;bool&gt; on _request is
		/// true. The return value is either the boxed bool false, when there is no content or no
		/// match, or the boxed int id of the stored result, so callers must check its type. results
		/// is always a new list, even on failure.
		/// </summary>
		public static object SmartQuery(Database _location, string _request, out List<AttributeDatabase> results)
		{
			int id = 0;
			results = new List<AttributeDatabase>();
			List<DataElement> content = _location != null ? _location.GetContent() : null;

			if (content == null)
			{
				return false;
			}

			foreach (AttributeDatabase elem in content)
			{
				if (QueryHelper.Evaluate<bool>(elem, _request))
				{
					results.Add(elem);
				}
			}

			if (results.Count == 0)
			{
				return false;
			}

			id = @global.AddNewQueryResult(results);	

			return id;
		}	

		/// <summary>
		/// For each element of _location, takes the sub-database at _relativePath and runs
		/// SmartQuery on it. All matches are pooled into one stored result. The inappropriate list
		/// is always returned empty, and an empty pool is still stored and given an id.
		/// </summary>
		public static int NewGroupQuery(Database _location, string _request, string _relativePath, out List<AttributeDatabase> _results, out List<AttributeDatabase> _inappropriateResults)
		{
			_results = new List<AttributeDatabase>();
			_inappropriateResults = new List<AttributeDatabase>();
			int id;


			List<Database> databases = (_location.GetContent() ?? new List<DataElement>()).ConvertAll<Database>(a=>(a as AttributeDatabase).GetElementFromPath(_relativePath) as Database);

			for (int i = 0; i < databases.Count; i++)
			{
				List<AttributeDatabase> result;
				SmartQuery(databases[i], _request, out result);

				if (result != null)
				{
					_results.AddRange(result);
				}				
			}

			id = @global.AddNewQueryResult(_results);

			return id;
		}	

		/// <summary>
		/// Stores the set union of two stored results. LINQ Union drops duplicates, so an element
		/// found in both counts once.
		/// </summary>
		public static int CombineQueries(int _queryA, int _queryB, out int _queryCount)
		{
			QueryResult<AttributeDatabase> queryA = Database.FindById<QueryResult<AttributeDatabase>>(_queryA);
			QueryResult<AttributeDatabase> queryB = Database.FindById<QueryResult<AttributeDatabase>>(_queryB);

			List<DataElement> listA = queryA.GetContent();
			List<DataElement> listB = queryB.GetContent();

			List<AttributeDatabase> elemsA;
			List<AttributeDatabase> elemsB;

			elemsA = listA != null ? listA.ConvertAll<AttributeDatabase>(a=>a as AttributeDatabase) : new List<AttributeDatabase>();
			elemsB = listB != null ? listB.ConvertAll<AttributeDatabase>(a=>a as AttributeDatabase) : new List<AttributeDatabase>();

			List<AttributeDatabase> finalResult = elemsA.Union(elemsB).ToList();
			_queryCount = finalResult.Count;

			return @global.AddNewQueryResult(finalResult);
		}

		/// <summary>
		/// Stores the elements of A that are not in B. LINQ Except also drops duplicates within A.
		/// </summary>
		public static int SubtractQueries(int _queryA, int _queryB, out int _queryCount)
		{
			QueryResult<AttributeDatabase> queryA = Database.FindById<QueryResult<AttributeDatabase>>(_queryA);
			QueryResult<AttributeDatabase> queryB = Database.FindById<QueryResult<AttributeDatabase>>(_queryB);

			List<DataElement> listA = queryA.GetContent();
			List<DataElement> listB = queryB.GetContent();

			List<AttributeDatabase> elemsA;
			List<AttributeDatabase> elemsB;

			elemsA = listA != null ? listA.ConvertAll<AttributeDatabase>(a=>a as AttributeDatabase) : new List<AttributeDatabase>();
			elemsB = listB != null ? listB.ConvertAll<AttributeDatabase>(a=>a as AttributeDatabase) : new List<AttributeDatabase>();

			List<AttributeDatabase> finalResult = elemsA.Except(elemsB).ToList();
			_queryCount = finalResult.Count;

			return @global.AddNewQueryResult(finalResult);
		}

		public static int GetQueryCount(int _queryId) 
		{
			return @global.GetResultCount(_queryId);
		}

		public static int GetQueryElement(int _queryId, int _iterator)
		{
			return @global.GetResultElement(_queryId, _iterator);
		}
			

		/// <summary>
		/// Filters, then stores the list, so the returned list is the same one the new result was
		/// built from.
		/// </summary>
		static List<AttributeDatabase> NewQuery_Internal(Database _location, List<Request> _requests, out int _queryId, out List<AttributeDatabase> _inappropriateResults)
		{
			List<AttributeDatabase> result = QueryRequestList(_location, _requests, out _inappropriateResults);
			_queryId = @global.AddNewQueryResult(result);
			return result;
		}

		/// <summary>
		/// Terms narrow the result by intersection in the order given. The first filtering term
		/// sets the result, and each later one keeps only the shared elements. An "inappropriate"
		/// term only sets a count, so it can appear anywhere in the request.
		/// </summary>
		static List<AttributeDatabase> QueryRequestList(Database _location, List<Request> _requests, out List<AttributeDatabase> _inappropriateResults)
		{
			List<AttributeDatabase> result = null;
			_inappropriateResults = null;

			int inappropriateCount = 0;

			foreach (Request request in _requests)
			{
				if (request.path == INAPPROPRIATE_TAG)
				{
					inappropriateCount = int.Parse(request.value as string);
				}
				else if (request.path == REQUEST_TAG)
				{
					// A "request" term reuses a stored result by its id as a filter.
					QueryResult<AttributeDatabase> queryResult = Database.FindById<QueryResult<AttributeDatabase>>(int.Parse(request.value as string));
					List<DataElement> queryList = queryResult.GetContent(); 
					List<AttributeDatabase> currentResult = new List<AttributeDatabase>();

					if (queryList != null)
                    {
						currentResult = queryList.ConvertAll<AttributeDatabase>(a=>a as AttributeDatabase);    
                    }

					if (result == null)
					{
						result = currentResult;
					}
					else
					{
						result =  result.Intersect(currentResult).ToList();		
					}
				}
				else if (request.path == ID_TAG)
				{
					List<AttributeDatabase> currentList = new List<AttributeDatabase>();
					AttributeDatabase attrib = Database.FindById<AttributeDatabase>(int.Parse(request.value as string));

					if (attrib != null)	
					{
						currentList.Add(attrib);
					}

					// With the Different comparator the element is removed from the result; as a
					// first term it is removed from every element of the location.
					if (request.comparator == ComparatorsOp.Different)
					{
						if (result == null)
						{
							// Start from every element in the location so that the excluded id has
							// something to be removed from.
							result = QueryAttribute(_location, string.Empty, ALL_TAG, null);
						}							
						result.Remove(attrib);
					}

					else
					{
						if (result == null)
						{
							result = new List<AttributeDatabase>(currentList);							
						}
						else
						{
							result = result.Intersect(currentList).ToList();
						}											
					}
				}
				else
				{
					List<AttributeDatabase> currentResult = QueryAttribute(_location, request.value, request.path, request.comparator);

					if (result == null)
					{
						result = currentResult;
					}
					else
					{
						result = result.Intersect(currentResult).ToList();
					}								
				}				
			}	

			// With no filter term every element of the location matches.
			if (result == null)
			{
				result = QueryAttribute(_location, string.Empty, ALL_TAG, null);
			}
			// Adds up to inappropriateCount random location elements that did not match. Example:
			// 3 of 10 match and the count is 2, so 2 of the other 7 are added and 5 come back.
			// This step is skipped when nothing matched.
			if (inappropriateCount > 0 && result.Count > 0)
			{				
				int iterator = inappropriateCount;
				_inappropriateResults = new List<AttributeDatabase>();

				List<AttributeDatabase> availableObjects = QueryAttribute(_location, string.Empty, ALL_TAG, null);
				while (iterator > 0 && availableObjects.Count > 0)
				{
					AttributeDatabase currentObject = availableObjects[UnityEngine.Random.Range(0, availableObjects.Count)];
					if (!result.Contains(currentObject))
					{
						result.Add(currentObject);
						_inappropriateResults.Add(currentObject);
						iterator--;
					}
					// Each drawn element leaves the pool, so the loop ends once the pool is empty,
					// even if fewer extras than requested exist.
					availableObjects.Remove(currentObject);
				}
			}
			// Shuffling mixes any extras in among the real matches.
			result.Shuffle();
			return result;
		}	

		/// <summary>
		/// Selects the location elements whose attribute at "attributes." plus _path passes
		/// _comparator against _value. The path "all" keeps every element. An element without the
		/// attribute matches only when the value is the string "NULL" and the comparator is
		/// Equality. Any exception is rethrown with the path and value in the message.
		/// </summary>
		private static List<AttributeDatabase> QueryAttribute(Database _location, object _value, string _path, Comparator _comparator)
		{
			try
			{
				List<AttributeDatabase> result = new List<AttributeDatabase>();
				List<DataElement> dataContent = _location.GetContent();

				if (dataContent == null)
				{
					return result;
				}

				foreach (AttributeDatabase element in dataContent)
				{
					if (_path == ALL_TAG)
					{
						result.Add(element);
						continue;
					}

					object attribute = element.GetValueFromPath(ATTRIBUTE_PATH + _path);
					object value = _value;
					if (attribute != null)
					{
						// A string value is parsed into the attribute's type. For a bool
						// attribute, a number counts as true when it is above 0, so "1" gives true
						// and "0" gives false.
						if (_value is string)
						{
							if (attribute is float)
							{
								value = float.Parse(_value as string);
							}
							else if (attribute is int)
							{
								value = int.Parse(_value as string);
							}
							else if (attribute is bool)
							{
								float floatResult;
								if (float.TryParse(_value as string, out floatResult))
								{
									value = floatResult > 0;
								}
								else
								{
									value = bool.Parse(_value as string);
								}
									
							}
						}
						else if (_value is bool)
						{
							if (attribute is float)
							{
								attribute = (float)attribute > 0;
							}
							else if (attribute is int)
							{
								attribute = (int)attribute > 0;
							}
							else if (attribute is string)
							{
								attribute = (attribute as string).Length > 0;
							}
							else if (attribute is Trait)
							{
								attribute = true;
							}
						}			

						// value is converted for each element from the original _value, so elements
						// storing the attribute with different types each compare in their own type.
						if (_comparator(attribute, value))
						{
							result.Add(element);
						}
					}
					else if (_value is string && (_value as string) == "NULL")					
					{
						if (_comparator == ComparatorsOp.Equality)
						{
							result.Add(element);
						}											
					}
				}
				return result;
			}
			catch (Exception e)
			{
				throw new Exception("Unvalid query : Attribute " + _path + " with Value " + _value.ToString(), e);	
			}	
		}			

		/// <summary>
		/// Shared store for every result made by the static methods; their ids are only meaningful
		/// here.
		/// </summary>
		public static Queries global = new Queries("queries");


		public static B83.ExpressionParser.ExpressionParser parser;



		/// <summary>
		/// Wraps the list and adds it to this store. The id returned is the one the stored result
		/// carries.
		/// </summary>
		public int AddNewQueryResult<T>(List<T> _list) where T : DataElement
		{
			QueryResult<T> result = new QueryResult<T>(_list);

			AddInternal(result);
			return result.id;

		}

		/// <summary>
		/// Returns 0 when the id is missing or does not hold a QueryResult.
		/// </summary>
		public int GetResultCount(int _id)
		{
			QueryResult queryResult = GetData(_id) as QueryResult;
			if (queryResult != null)
			{
				return queryResult.GetElementCount();
			}
			return 0;
		}

		/// <summary>
		/// Returns the element id at the given position, or 0 when the lookup yields null. Unlike
		/// GetResultCount, this uses a hard cast, so an id that holds some other type throws.
		/// </summary>
		public int GetResultElement(int _id, int _iterator)
		{			
			QueryResult queryResult = (QueryResult)GetData(_id);
			if (queryResult != null)
			{
				return queryResult.GetElementId(_iterator);
			}
			return 0;
		}
	}
}
