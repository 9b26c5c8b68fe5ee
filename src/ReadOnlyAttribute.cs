/*
 * Marker with no data, placed on serialized fields as [ReadOnly].
 */
using UnityEngine;

public class ReadOnlyAttribute : PropertyAttribute
{
}
