/*
 * Field attribute holding a sub-header title and a spacing, 4 by default.
 */
using UnityEngine;

public class SubHeaderAttribute : PropertyAttribute
{
    public string title;
    public float space;

    public SubHeaderAttribute(string _title, float _space = 4)
    {
        title = _title;
        space = _space;
    }
}
