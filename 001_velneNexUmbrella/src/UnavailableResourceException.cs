/*
 * Exception type with only a parameterless constructor, so it carries no custom message.
 */
using System;

namespace velneNex.Umbrella
{
    public class UnavailableResourceException : Exception
    {
        public UnavailableResourceException()
        { }
    }
}
