/*
 * Empty marker attribute: it holds no data, so only its presence counts.
 */
using System;

namespace ImageTemplateNet
{
    public class DesignTimePropertyAttribute : Attribute
    {

        public DesignTimePropertyAttribute()
        { }
    }
}
