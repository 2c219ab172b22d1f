// Stand-in for the maker's abstractions library: unique identifiers.
using System;

namespace Braroro.Elvovia.TC.Libs.Abstractions
{
    public static class UidGenerator
    {
        /// <summary>
        /// A new GUID as a string.
        /// </summary>
        public static string New => Guid.NewGuid().ToString();
    }
}
