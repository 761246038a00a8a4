/*
 * Declares two COM-visible contracts for order data, one for a new order and one for a delete.
 * Both share the same order fields, and the delete contract adds three more. Each price crosses
 * COM as the Currency type.
 */
using System;
using System.Runtime.InteropServices;
using System.ComponentModel;


namespace Dornerel.API.Future.Client.OrderFormat
{
    /// <summary>
    /// The fixed Guid is the interface identity COM callers bind to, and EditorBrowsable hides the
    /// type from IntelliSense.
    /// </summary>
    [Guid("6B54E945-CCF8-4341-AAA3-AC4E9B04E579")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public interface IFOrderNew
    {
        string bhno { get; set; }

        string cseq { get; set; }

        string mtype { get; set; }

        string sflag { get; set; }

        string commo { get; set; }

        string fir { get; set; }

        string rtype { get; set; }

        string otype { get; set; }

        string bs { get; set; }

        int qty { get; set; }

        decimal price
        {
            // Currency is a 64-bit integer scaled by 10,000, so the price keeps four decimal
            // places; for example, 12.5 travels as 125000.
            [return: MarshalAs(UnmanagedType.Currency)]
            get;
            [param: MarshalAs(UnmanagedType.Currency)]
            set;
        }
    }    

    /// <summary>
    /// It has its own Guid, so COM treats it as a separate interface from IFOrderNew even though
    /// most members match.
    /// </summary>
    [Guid("5D5DB7E9-F51B-4887-B7DD-9D2C4A5BBCEB")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public interface IFOrderDelete
    {
        string tdate { get; set; }
        string netno { get; set; }
        string dseq { get; set; }
        string bhno { get; set; }

        string cseq { get; set; }

        string mtype { get; set; }

        string sflag { get; set; }

        string commo { get; set; }

        string fir { get; set; }

        string rtype { get; set; }

        string otype { get; set; }

        string bs { get; set; }

        int qty { get; set; }

        decimal price
        {
            [return: MarshalAs(UnmanagedType.Currency)]
            get;
            // The setter uses the same Currency marshaling as the getter, so values round-trip
            // through COM in both directions.
            [param: MarshalAs(UnmanagedType.Currency)]
            set;
        }
    }
}
