/*
 * Attribute that attaches a fixed text label to whatever it decorates.
 */
using System;

public class LabelAttribute : Attribute
{
    public readonly string Label;

    public LabelAttribute(string label)
    {
        Label = label;
    }
}
