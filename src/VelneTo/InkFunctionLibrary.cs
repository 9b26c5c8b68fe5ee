/*
 * Connects an ink Story to the game's object databases, so ink scripts can read and change
 * attributes, move objects between inventories, run queries, bind character aliases and get hashed
 * random numbers. Init stores the story, reference library, alias table and the two databases,
 * then makes two bindings: the same callbacks are bound as ink external functions (ext_*), and
 * also wrapped as string-argument custom functions ($*) that RunCustomFunction looks up by name.
 * Custom function results are written back into the story as OUTPUT_0, OUTPUT_1 and so on. Init
 * must run before any callback fires, because every callback reads the fields it sets. Most
 * lookups report failure by returning false (or -1 for counts) instead of an id.
 */
using Ink.Runtime;
using System;
using System.Collections.Generic;
using UnityEngine;
using xxHashSharp;

namespace VelneTo
{
    /// <summary>
    /// A collection of ink functions and custom functions for advanced state manipulation. Each project has different needs for these functions and should therefore override this class with its own behaviour.
    /// </summary>
    public abstract class InkFunctionLibrary : ScriptableObject
    {
        #region Ink variables

        /// <summary>
        /// Game's main inventory id
        /// </summary>
        public const string INKVAR_INVENTORY = "INVENTORY";

        /// <summary>
        /// Id of all the crew members
        /// </summary>
        public const string INKVAR_COMPANIONS = "CREW_ID";
        
        /// <summary>
        /// Number of object returned by last query
        /// </summary>
        public const string INKVAR_QUERY_COUNT = "QUERY_COUNT";

        /// <summary>
        /// Ink variables containing custom function outputs named OUTPUT_0, OUTPUT_1 etc.
        /// </summary>
        public const string INKVAR_CUSTOMFUNCTIONOUTPUT = "OUTPUT_";
        #endregion

        public const string INK_NULLVALUE = "NULL";

        /// <summary>
        /// Holds a float score together with the test string and the Character it belongs to; the
        /// constructor only copies the three values.
        /// </summary>
        public struct ChoiceTestResult
        {
            public float score;
            public string test;
            public Character character;

            public ChoiceTestResult(float score, string test, Character character)
            {
                this.score = score;
                this.test = test;
                this.character = character;
            }
        }

        /// <summary>
        /// Receives the raw string arguments and returns the values to copy into OUTPUT_i, or null
        /// when nothing should be written.
        /// </summary>
        protected delegate object[] CustomFunction(string[] args);
        /// <summary>
        /// Maps each registered name to its delegate, and is what RunCustomFunction searches.
        /// </summary>
        private Dictionary<string, CustomFunction> customFunctionFinder = new Dictionary<string, CustomFunction>();
        /// <summary>
        /// Kept index-aligned with customFunctionsArgNames, so entry i here names the function
        /// whose argument labels are entry i there.
        /// </summary>
        private List<string> customFunctionsNames = new List<string>();
        private List<string[]> customFunctionsArgNames = new List<string[]>();

        /// <summary>
        /// Starts at 0 and moves forward one step on each argument-less ext_Random or $Random call,
        /// giving the sequence of values those calls return.
        /// </summary>
        private int inkRandomIterator = 0;

        /// <summary>
        /// These fields stay null until Init assigns them, so any callback that runs earlier
        /// dereferences null.
        /// </summary>
        protected Story story;
        protected ReferenceLibrary referenceLibrary;
        protected CharacterAliases characterAliases;
        protected EnumerableDatabase inventory;
        protected EnumerableDatabase companions;

        protected InkFunctionLibrary()
        {
        }

        /// <summary>
        /// Assignment has to come before binding, because BindCustomFunctions passes the function
        /// list to referenceLibrary and the bound callbacks read story, inventory and companions.
        /// </summary>
        public virtual void Init(Story _story, CharacterAliases _characterAliases, EnumerableDatabase _companions, EnumerableDatabase _inventory)
        {
            story = _story;
            // The library comes from the ReferenceLibrary singleton, not from a parameter;
            // BindCustomFunctions can replace it afterwards.
            referenceLibrary = ReferenceLibrary.Instance();
            characterAliases = _characterAliases;
            companions = _companions;
            inventory = _inventory;
            BindInkFunctions();
            BindCustomFunctions();
        }

        /// <summary>
        /// Each generic argument list names the parameter types ink hands in, ending with the
        /// return type for callbacks that give ink a value. ext_Length exists only on this side,
        /// while $GetSpecialValue and $SetSpecialValue exist only in the custom table.
        /// </summary>
        protected virtual void BindInkFunctions()
        {
            story.BindExternalFunction("ext_InitializationCallback", ink_InitializationCallback);

            story.BindExternalFunction<int, string, object>("ext_SetValue", ink_SetValue);
            story.BindExternalFunction<int, string, object>("ext_IncrementValue", ink_IncrementValue);
            story.BindExternalFunction<int, string>("ext_GetValue", ink_GetValue);
            
            story.BindExternalFunction<string>("ext_NewObj", ink_NewObject);
            story.BindExternalFunction<string, string, bool>("ext_NewChar", ink_NewCharacter);
            story.BindExternalFunction<string, int>("ext_UseChar", ink_UseCharacter);
            story.BindExternalFunction("ext_PurgeChar", ink_PurgeAliases);
            story.BindExternalFunction<string>("ext_GetCharInventory", ink_GetCharacterInventory);
            story.BindExternalFunction<int>("ext_GetCharInventoryById", ink_GetInventory);

            story.BindExternalFunction<int, string>("ext_CountObj", ink_GetObjCount);
            story.BindExternalFunction<int, string, int>("ext_GetObj", ink_GetObj);
            story.BindExternalFunction<int, int>("ext_HasObj", ink_HasObj);
            story.BindExternalFunction<int, int>("ext_AddObj", ink_AddObj);
            story.BindExternalFunction<int, int>("ext_RemoveObj", ink_RemObj);
            story.BindExternalFunction<int, string>("ext_Query", ink_Query);
            story.BindExternalFunction<int>("ext_QueryCount", ink_QueryCount);
            story.BindExternalFunction<int, int>("ext_QueryGet", ink_QueryElement);
            story.BindExternalFunction<int, int>("ext_CombineQueries", ink_CombineQueries);
            story.BindExternalFunction<int, int>("ext_SubtractQueries", ink_SubtractQueries);

            // The general form hands over ink's arguments as a raw object array, so ext_Random
            // takes any number of arguments.
            story.BindExternalFunctionGeneral("ext_Random", ink_RandomHash);
            
            story.BindExternalFunction<float>("ext_Floor", ink_Floor);

            story.BindExternalFunction<string>("ext_Length", ink_StringLength);
            if (System.Diagnostics.Debugger.IsAttached)
            {
                Debug.Log("Debugger Is Attached!");
            }
        }

        /// <summary>
        /// Binds custom functions
        /// </summary>
        public void BindCustomFunctions(ReferenceLibrary r = null)
        {
            // (Re)Init
            customFunctionFinder.Clear();
            // The three tables are cleared together so that names and argument labels stay
            // aligned, and so that registering a name again does not make Dictionary.Add throw.
            customFunctionsNames.Clear();
            customFunctionsArgNames.Clear();

            // Bind
            BindCustomFunctions_Internal();

            // Passing r replaces the stored library before the list is published; with r null the
            // library from Init is used, so a call made before Init with no r dereferences null.
            if (r != null)
            {
                referenceLibrary = r;
            }

            // Publishes names and argument labels in registration order, as arrays, to the
            // reference library.
            referenceLibrary.SetCustomFunctionList(customFunctionsNames.ToArray(), customFunctionsArgNames.ToArray());
        }


        /// <summary>
        /// Names carry a $ prefix. The label strings only describe the arguments to the reference
        /// library; each delegate reads its arguments by position. Func-based wrappers write one
        /// output and Action-based ones ($UseChar, $AddObj, $PurgeChar) write none. Overrides can
        /// call this base method and then register more functions.
        /// </summary>
        protected virtual void BindCustomFunctions_Internal()
        {
            RegisterCustomFunction("$InitializationCallback", this.CreateCustomFunction<object>(ink_InitializationCallback));

            RegisterCustomFunction("$SetValue", this.CreateCustomFunction<int, string, object>(ink_SetValue), "objId", "path", "value");
            RegisterCustomFunction("$IncrementValue", this.CreateCustomFunction<int, string, object>(ink_IncrementValue), "objId", "path", "value");
            RegisterCustomFunction("$GetValue", this.CreateCustomFunction<int, string, object>(ink_GetValue), "objId", "path");

            RegisterCustomFunction("$NewObj", this.CreateCustomFunction<string, object>(ink_NewObject), "templateId");
            RegisterCustomFunction("$GetSpecialValue", this.CreateCustomFunction<int, string, object>(ink_GetSpecialValue), "objId", "path");
            RegisterCustomFunction("$SetSpecialValue", this.CreateCustomFunction<int, string, object>(ink_SetSpecialValue), "objId", "path", "value");
            RegisterCustomFunction("$NewChar", this.CreateCustomFunction<string, string, bool, object>(ink_NewCharacter), "alias", "templateId", "temp");
            RegisterCustomFunction("$UseChar", this.CreateCustomFunction<string, int>(ink_UseCharacter), "alias", "id");
            RegisterCustomFunction("$PurgeChar", CreateCustomFunction(ink_PurgeAliases));
            RegisterCustomFunction("$GetCharInventory", this.CreateCustomFunction<string, object>(ink_GetCharacterInventory), "alias");
            RegisterCustomFunction("$GetCharInventoryById", this.CreateCustomFunction<int, object>(ink_GetInventory), "charId");

            RegisterCustomFunction("$CountObj", this.CreateCustomFunction<int, string, object>(ink_GetObjCount), "ownerId", "name");
            RegisterCustomFunction("$GetObj", this.CreateCustomFunction<int, string, int, object>(ink_GetObj), "ownerId", "name", "number");
            RegisterCustomFunction("$HasObj", this.CreateCustomFunction<int, int, object>(ink_HasObj), "ownerId", "objId");
            RegisterCustomFunction("$AddObj", this.CreateCustomFunction<int, int>(ink_AddObj), "ownerId", "objId");
            RegisterCustomFunction("$RemObj", this.CreateCustomFunction<int, int, object>(ink_RemObj), "ownerId", "objId");

            RegisterCustomFunction("$Query", this.CreateCustomFunction<int, string, object>(ink_Query), "inventoryId", "request");
            RegisterCustomFunction("$QueryCount", this.CreateCustomFunction<int, object>(ink_QueryCount), "queryId");
            RegisterCustomFunction("$QueryGet", this.CreateCustomFunction<int, int, object>(ink_QueryElement), "queryId", "number");
            RegisterCustomFunction("$CombineQueries", this.CreateCustomFunction<int, int, object>(ink_CombineQueries), "queryA", "queryB");
            RegisterCustomFunction("$SubtractQueries", this.CreateCustomFunction<int, int, object>(ink_SubtractQueries), "queryA", "queryB");

            // The general factory passes the whole string argument array through as the object
            // array.
            RegisterCustomFunction("$Random", CreateCustomFunctionGeneral(ink_RandomHash), "x");

            RegisterCustomFunction("$Floor", this.CreateCustomFunction<float, object>(ink_Floor), "f");
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException on a duplicate name before either list is
        /// touched, so a failed registration leaves the three tables aligned.
        /// </summary>
        protected void RegisterCustomFunction(string funcName, CustomFunction func, params string[] argNames)
        {
            customFunctionFinder.Add(funcName, func);
            customFunctionsNames.Add(funcName);
            customFunctionsArgNames.Add(argNames);
        }

        /// <summary>
        /// Runs the custom function named funcName, which must be registered in the ReferenceLibrary as well. This function will be run with args, and return values of type object will be returned in variables OUTPUT_0, OUTPUT_1 etc.
        /// </summary>
        /// <param name="funcName"></param>
        /// <param name="args"></param>
        public void RunCustomFunction(string funcName, string[] args)
        {
            if (funcName == "$AddInterlude")
            {
                Debug.Log("ah bah quand meme");
            }
            CustomFunction func;
            // An unknown name is logged as an error, no OUTPUT variable is written, and nothing is
            // thrown.
            if (customFunctionFinder.TryGetValue(funcName, out func))
            {
                object[] outputs = func(args);
                if (outputs != null)
                {
                    // Only indices 0 to Length-1 are written, so values left at higher OUTPUT_i by
                    // an earlier call stay in place. For example, a one-result function overwrites
                    // OUTPUT_0 and leaves OUTPUT_1 as it was.
                    for (int i = 0; i < outputs.Length; i++)
                    {
                        story.variablesState[INKVAR_CUSTOMFUNCTIONOUTPUT + i.ToString()] = outputs[i];
                    }
                }
                return;
            }
            else
            {
                UnityEngine.Debug.LogError("Unregistered function : " + funcName);
            }
        }

        #region Delegate Factories

        /// <summary>
        /// Action-based factories return null outputs, so RunCustomFunction writes nothing for
        /// them. Each argument is coerced from its string by Toolkit.TryCoerce in position order;
        /// extra strings are ignored, and too few raise IndexOutOfRangeException when the delegate
        /// runs.
        /// </summary>
        protected CustomFunction CreateCustomFunction(Action baseFunc)
        {
            return (args) =>
            {
                object[] outputs = null;

                baseFunc();

                return outputs;
            };
        }

        protected CustomFunction CreateCustomFunction<T>(Action<T> baseFunc)
        {
            return (args) =>
            {
                object[] outputs = null;

                baseFunc(Toolkit.TryCoerce<T>(args[0]));

                return outputs;
            };
        }

        protected CustomFunction CreateCustomFunction<T1, T2>(Action<T1, T2> baseFunc)
        {
            return (args) =>
            {
                object[] outputs = null;

                baseFunc(Toolkit.TryCoerce<T1>(args[0]), Toolkit.TryCoerce<T2>(args[1]));

                return outputs;
            };
        }

        protected CustomFunction CreateCustomFunction<T1, T2, T3>(Action<T1, T2, T3> baseFunc)
        {
            return (args) =>
            {
                object[] outputs = null;

                baseFunc(Toolkit.TryCoerce<T1>(args[0]), Toolkit.TryCoerce<T2>(args[1]), Toolkit.TryCoerce<T3>(args[2]));

                return outputs;
            };
        }

        /// <summary>
        /// Func-based factories wrap the single result in a one-element array, so it always lands
        /// in OUTPUT_0.
        /// </summary>
        protected CustomFunction CreateCustomFunction<TResult>(Func<TResult> baseFunc)
        {
            return (args) =>
            {
                object[] outputs = new object[1];

                outputs[0] = baseFunc();

                return outputs;
            };
        }

        protected CustomFunction CreateCustomFunction<T1, TResult>(Func<T1, TResult> baseFunc)
        {
            return (args) =>
            {
                object[] outputs = new object[1];

                outputs[0] = baseFunc(Toolkit.TryCoerce<T1>(args[0]));

                return outputs;
            };
        }

        protected CustomFunction CreateCustomFunction<T1, T2, TResult>(Func<T1, T2, TResult> baseFunc)
        {
            return (args) =>
            {
                object[] outputs = new object[1];

                outputs[0] = baseFunc(Toolkit.TryCoerce<T1>(args[0]), Toolkit.TryCoerce<T2>(args[1]));

                return outputs;
            };
        }

        protected CustomFunction CreateCustomFunction<T1, T2, T3, TResult>(Func<T1, T2, T3, TResult> baseFunc)
        {
            return (args) =>
            {
                object[] outputs = new object[1];

                outputs[0] = baseFunc(Toolkit.TryCoerce<T1>(args[0]), Toolkit.TryCoerce<T2>(args[1]), Toolkit.TryCoerce<T3>(args[2]));

                return outputs;
            };
        }

        /// <summary>
        /// The whole argument array is passed through uncoerced, leaving parsing to baseFunc.
        /// </summary>
        protected CustomFunction CreateCustomFunctionGeneral(Func<object[], object> baseFunc)
        {
            return (args) =>
            {
                object[] outputs = new object[1];

                outputs[0] = baseFunc(args);

                return outputs;
            };
        }

        #endregion

        /// <summary>
        /// With absolute true the value is replaced; otherwise the current value is coerced to
        /// float and f is added. For example, a current 2 with f = 1.5 becomes 3.5.
        /// </summary>
        protected virtual void SetFloatVariable(string var, float f, bool absolute)
        {
            story.variablesState[var] = absolute ? f : (Toolkit.TryCoerce<float>(story.variablesState[var]) + f);
        }

        #region Callbacks

        /// <summary>
        /// Publishes the ids of the two databases given to Init into their ink variables. It
        /// returns 0 so the ink call has a value to use.
        /// </summary>
        protected virtual object ink_InitializationCallback()
        {
            story.variablesState[INKVAR_INVENTORY] = inventory.id;
            story.variablesState[INKVAR_COMPANIONS] = companions.id;

            return 0;
        }

        #endregion
        #region Generic Object Functions

        /// <summary>
        /// The owner must resolve to an AttributeDatabase whose "inventory" element is an
        /// EnumerableDatabase; the ?. and the as cast both give null when any link is missing or of
        /// the wrong type. Returning -1 keeps that failure apart from a real count of 0.
        /// </summary>
        protected virtual object ink_GetObjCount(int _ownerId, string _name)
        {
            // An unknown owner, like an owner with no "inventory" element, is handled as an error.
            EnumerableDatabase ed = UniqueObject<DataElement>.FindById<AttributeDatabase>(_ownerId)?.GetElementFromPath("inventory") as EnumerableDatabase;

            if (ed == null)
            {
                return -1;
            }

            return ed.GetInstanceCount(_name);
        }

        /// <summary>
        /// A missing inventory gives false rather than -1; otherwise the result is whatever
        /// GetInstanceId returns for the _number-th instance named _name.
        /// </summary>
        protected virtual object ink_GetObj(int _ownerId, string _name, int _number)
        {
            EnumerableDatabase ed = UniqueObject<DataElement>.FindById<AttributeDatabase>(_ownerId)?.GetElementFromPath("inventory") as EnumerableDatabase;

            if (ed == null)
            {
                return false;
            }

            return ed.GetInstanceId(_name, _number);
        }

        /// <summary>
        /// Boxes the shared HasObj check so it can be returned to ink.
        /// </summary>
        protected virtual object ink_HasObj(int _ownerId, int _objId)
        {
            return HasObj(_ownerId, _objId);
        }

        /// <summary>
        /// True only when the owner's inventory exists and GetData finds an entry for _objId.
        /// </summary>
        bool HasObj(int _ownerId, int _objId)
        {
            EnumerableDatabase ed = UniqueObject<DataElement>.FindById<AttributeDatabase>(_ownerId)?.GetElementFromPath("inventory") as EnumerableDatabase;

            if (ed == null)
            {
                return false;
            }
            return !(ed.GetData(_objId) == null);
        }

        /// <summary>
        /// An owner without an inventory, or an unknown object id, makes this return without any
        /// change; adding an object that is already present throws. The owner's inventory is looked
        /// up again inside HasObj.
        /// </summary>
        protected virtual void ink_AddObj(int _ownerId, int _objId)
        {
            EnumerableDatabase ed = UniqueObject<DataElement>.FindById<AttributeDatabase>(_ownerId)?.GetElementFromPath("inventory") as EnumerableDatabase;

            if (ed == null)
            {
                return;
            }

            if (!HasObj(_ownerId, _objId))
            {
                DataElement de = UniqueObject<DataElement>.FindById<DataElement>(_objId);

                // Error
                if (de == null)
                {
                    return;
                }

                // The owner id is written only once the object is known to exist.
                AttributeDatabase.SetAttributeValueFromPath(_objId, "internal_ownerId", _ownerId);
                ed.AddInstance(de);
            }
            else
            {
                throw new System.Exception("This inventory already has this object.");
            }
        }

        /// <summary>
        /// Both lookups happen before either is checked, and each failure logs its own message and
        /// returns false. A successful removal resets internal_ownerId to 0, undoing what
        /// ink_AddObj writes.
        /// </summary>
        protected virtual object ink_RemObj(int _ownerId, int _objId)
        {
            EnumerableDatabase ed = UniqueObject<DataElement>.FindById<AttributeDatabase>(_ownerId)?.GetElementFromPath("inventory") as EnumerableDatabase;

            DataElement de = UniqueObject<DataElement>.FindById<DataElement>(_objId);

            if (ed == null)
            {
                // Error
                UnityEngine.Debug.LogError("Location does not exist");
                return false;
            }
            if (de == null)
            {
                // Error
                UnityEngine.Debug.LogError("Object does not exist");
                return false;
            }

            if (ed.RemoveInstance(de))
            {
                AttributeDatabase.SetAttributeValueFromPath(_objId, "internal_ownerId", 0);
                return true;
            }
            else
            {
                UnityEngine.Debug.LogError("Object not in this location");
                return false;
            }
        }

        #endregion

        #region Query Functions
 
        /// <summary>
        /// Unlike the object functions, the id here must be an EnumerableDatabase itself, not an
        /// owner holding one. An unknown id returns false and leaves QUERY_COUNT unchanged.
        /// Otherwise SmartQuery's returned value goes back to ink and the size of its result list
        /// goes into QUERY_COUNT.
        /// </summary>
        protected virtual object ink_Query(int _inventoryId, string _request)
        {
            int queryCount = 0;

            EnumerableDatabase database = UniqueObject<DataElement>.FindById<EnumerableDatabase>(_inventoryId);

            if (database == null)
            {
                return false;
            }
            List<AttributeDatabase> queryResult;
            object q = Queries.SmartQuery(database, _request, out queryResult);
            queryCount = queryResult.Count;
            story.variablesState[INKVAR_QUERY_COUNT] = queryCount;
            return q;
        }


        /// <summary>
        /// A negative id on either side returns false without touching QUERY_COUNT; otherwise
        /// Queries reports the combined size through queryCount, which is stored before the new
        /// query id is returned.
        /// </summary>
        protected virtual object ink_CombineQueries(int _queryA, int _queryB)
        {
            int queryCount = -1; 
            if(_queryA < 0 || _queryB < 0)
            {
                return false;
            }
            int q = Queries.CombineQueries(_queryA, _queryB, out queryCount);
            story.variablesState[INKVAR_QUERY_COUNT] = queryCount;
            return q;
        }

        /// <summary>
        /// Follows the same guard and count update as ink_CombineQueries, using
        /// Queries.SubtractQueries.
        /// </summary>
        protected virtual object ink_SubtractQueries(int _queryA, int _queryB)
        {
            int queryCount = -1;
            if (_queryA < 0 || _queryB < 0)
            {
                return false;
            }
            int q = Queries.SubtractQueries(_queryA, _queryB, out queryCount);
            story.variablesState[INKVAR_QUERY_COUNT] = queryCount;
            return q;
        }



        /// <summary>
        /// Reads a stored query's size without changing QUERY_COUNT.
        /// </summary>
        protected virtual object ink_QueryCount(int _queryId)
        {
            return Queries.GetQueryCount(_queryId);
        }

        protected virtual object ink_QueryElement(int _queryId, int _number)
        {
            Debug.Log("get query element " + _number);
            return Queries.GetQueryElement(_queryId, _number);
        }

        #endregion

        #region Attribute Databases Functions

        /// <summary>
        /// Returns whatever AttributeDatabase resolves at the path, with no fallback value.
        /// </summary>
        protected virtual object ink_GetValue(int _objId, string _path)
        {
            return AttributeDatabase.GetAttributeValueFromPath(_objId, _path);
        }

        protected virtual void ink_SetValue(int _objId, string _path, object _value)
        {
            AttributeDatabase.SetAttributeValueFromPath(_objId, _path, _value);
        }

        /// <summary>
        /// Keeps "special.&lt;path&gt;" and "attributes.&lt;path&gt;" in step, so a path of
        /// "strength" writes both "special.strength" and "attributes.strength". Only the special
        /// entry's existence decides between setting both and adding both.
        /// </summary>
        protected virtual void ink_SetSpecialValue(int _objId, string _path, object _value)
        {
            object x;
            if (AttributeDatabase.TryGetValueFromPath(_objId, "special." + _path, out x))
            {
                AttributeDatabase.SetValueFromPath(_objId, "special." + _path, _value);
                AttributeDatabase.SetValueFromPath(_objId, "attributes." + _path, _value);
            }
            else
            {
                AttributeDatabase.AddValueFromPath(_objId, "special." + _path, _value);
                AttributeDatabase.AddValueFromPath(_objId, "attributes." + _path, _value);
            }
        }

        /// <summary>
        /// A missing entry returns false, so ink cannot tell it apart from a stored false.
        /// </summary>
        protected virtual object ink_GetSpecialValue(int _objId, string _path)
        {
            object x;
            if (AttributeDatabase.TryGetValueFromPath(_objId, "special." + _path, out x))
            {
                return x;
            }
            return false;
        }

        /// <summary>
        /// Returns the id of the character's inventory; an id that is not a Character returns
        /// false.
        /// </summary>
        protected virtual object ink_GetInventory(int _id)
        {
            Character c = UniqueObject<DataElement>.FindById<Character>(_id);
            // An unknown id gives false, as in the other lookups.
            if (c == null)
            {
                return false;
            }
            return c.GetInventory().id;
        }

        /// <summary>
        /// Only float and int attribute values are changed. For a float value, the increment may be
        /// a float, an int or a numeric string (parsed by float.Parse with the current culture,
        /// throwing FormatException otherwise); any other increment type leaves the value
        /// unchanged. For example, 2.5 plus "1" stores 3.5.
        /// </summary>
        protected virtual void ink_IncrementValue(int _objId, string _path, object _value)
        {
            object v = AttributeDatabase.GetAttributeValueFromPath(_objId, _path);

            if (v is float)
            {
                float fv;

                if (_value is float)
                {
                    fv = (float)_value;
                }
                else if (_value is int)
                {
                    fv = (int)_value;
                }
                else if (_value is string)
                {
                    fv = float.Parse(((string)_value));
                }
                else
                {
                    return;
                }
                AttributeDatabase.SetAttributeValueFromPath(_objId, _path, fv + (float)v);
            }

            // This check is not an else of the float branch, so a value that is neither float nor
            // int is left unchanged, and an int value with a float increment takes it truncated.
            if (v is int)
            {
                if (_value is string)
                {
                    _value = int.Parse((string)_value);
                }

                // In this case cast it as an int
                AttributeDatabase.SetAttributeValueFromPath(_objId, _path, Toolkit.TryCoerce<int>(_value) + (int)v);
                return;
            }
        }

        #endregion

        #region Object Functions

        /// <summary>
        /// Builds a new element from the template through the reference library and returns its id,
        /// or false if no element was produced.
        /// </summary>
        protected virtual object ink_NewObject(string _templateId)
        {
            DataElement de;
          
            de = referenceLibrary.InstantiateTemplate(_templateId);

            if (de != null)
            {
                return de.id;
            }
            else
            {
                // Error!
                return false;
            }
        }

        #endregion

        #region Character Springs Binding Functions

        /// <summary>
        /// Instantiates the template like ink_NewObject, then registers the new element under
        /// _alias with the _temp flag before returning its id.
        /// </summary>
        protected virtual object ink_NewCharacter(string _alias, string _templateId, bool _temp)
        {
            DataElement de;

            de = referenceLibrary.InstantiateTemplate(_templateId);
            if (de != null)
            {
                characterAliases.AddCharacter(_alias, de as Character, _temp);
                return de.id;
            }
            else
            {
                // Error!
                return false;
            }
        }

        /// <summary>
        /// Points the alias at an element that already exists, found by its id, without
        /// instantiating anything.
        /// </summary>
        protected virtual void ink_UseCharacter(string _alias, int _id)
        {
            characterAliases.UseCharacter(_alias, _id);
        }

        /// <summary>
        /// Resolves the alias through characterAliases and returns that character's inventory id.
        /// </summary>
        protected virtual object ink_GetCharacterInventory(string _alias)
        {
            return characterAliases.GetCharacter(_alias).GetInventory().id;
        }

        /// <summary>
        /// Hands clearing the alias table over to CharacterAliases.Purge.
        /// </summary>
        protected virtual void ink_PurgeAliases()
        {
            characterAliases.Purge();
        }

        #endregion

        #region Other Springs Binding Functions

        /// <summary>
        /// With no arguments the result depends only on inkRandomIterator, which each such call
        /// advances, so repeated calls return new values.
        /// </summary>
        protected virtual object ink_RandomHash(object[] args)
        {
            // With arguments, the iterator is neither read nor advanced, so the same arguments
            // always hash to the same value.
            if (args.Length == 0)
            {
                return Toolkit.xxHashRandom.Value(inkRandomIterator++);
            }
            int[] nargs = new int[args.Length];
            for (var i = 0; i < args.Length; i++)
            {
                // Non-int arguments are unboxed as float and truncated toward zero, so 2.7 becomes
                // 2 and -2.7 becomes -2.
                if (args[i] is int)
                {
                    nargs[i] = (int)args[i];
                }
                else
                {
                    nargs[i] = (int)(float)args[i];
                }

            }
            return Toolkit.xxHashRandom.Value(nargs);
        }

        /// <summary>
        /// Rounds toward negative infinity and returns an int, so -1.5 gives -2 and 1.5 gives 1.
        /// </summary>
        protected virtual object ink_Floor(float f)
        {
            return Mathf.FloorToInt(f);
        }

        /// <summary>
        /// Length counts UTF-16 code units, so a character outside the Basic Multilingual Plane
        /// counts as 2.
        /// </summary>
        protected virtual object ink_StringLength(string s)
        {
            return s.Length;
        }

        #endregion
    }
}
