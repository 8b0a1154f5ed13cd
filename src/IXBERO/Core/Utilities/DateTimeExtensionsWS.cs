/*
 * Wraps DateTime's constructor that takes a calendar and a kind in a static method. Arguments pass
 * straight through, so range checks and exceptions come from that constructor.
 */
using System;
using System.Globalization;

namespace IXBERO.Core.Utilities {

    //
    // This is necessary to make iOS IL2CPP work...
    //
    public static class DateTimeExtensionsWS {

        public static DateTime NewDateTime ( int year, int month, int day, int hour, int minute, int second, int millisecond, Calendar calendar, DateTimeKind kind ) {

            return new DateTime ( year, month, day, hour, minute, second, millisecond, calendar, kind );
        }

    }
}
