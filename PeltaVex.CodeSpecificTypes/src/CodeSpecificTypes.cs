/*
 * Exposes four static get-only string properties whose values are set once at type initialization
 * and cannot be reassigned.
 */
namespace PeltaVex.CodeSpecificTypes
{
    using System;


    public class CodeSpecificTypes
    {
        public static String None { get; } = "";
        public static String GenericStatement { get; } = "";
        public static String GenericCompositeStatement { get; } = "";
        public static String BracketedStatement { get; } = "";
    }

}
