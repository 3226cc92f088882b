/*
 * Enum with two options, Single and Both, and no logic.
 */
using System;

namespace ImageTemplateNet
{
    public enum RandomAngleDirection
    {
        Single,
        Both
    }
}
