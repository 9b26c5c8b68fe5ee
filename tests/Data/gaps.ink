// Story for tests/Gaps/InkFlowTests.cs: a header InkFlow.Init runs, then a knot of "$" lines and a line
// that reads a custom function's output and an EXTERNAL function's result, and a knot of the library's
// attribute and random functions on the character whose id is TARGET.
EXTERNAL CAP(s)
EXTERNAL ext_SetValue(objId, path, value)
EXTERNAL ext_IncrementValue(objId, path, value)
EXTERNAL ext_Random()
VAR OUTPUT_0 = 0
VAR TARGET = 0

The harbour wakes.
-> DONE

=== pay_fees ===
$IncrementResources:3
$Floor:2.7
{CAP("maren")} counts {OUTPUT_0} crates.
-> DONE

=== story_functions ===
$SetValue:{TARGET},available,false
~ ext_SetValue(TARGET, "nickname", 1)
~ ext_IncrementValue(TARGET, "strength", 1.5)
{ext_Random()} {ext_Random()} {ext_Random()}
-> DONE
