using System;

namespace IXBERO.Core.Utilities {
    //
    // This is necessary to make iOS IL2CPP work...
    //
    public static class TypeExtensionsWS {

        public static Boolean IsEnum ( this Type type ) {

            return type.IsEnum;
        }

        /// <summary>
        /// Returns the same Type unchanged; no TypeInfo conversion happens.
        /// </summary>
        public static Type GetCompatibleTypeInfo ( this Type self ) {

            return self;
        }

    }

}
