/*
 * Binds one data node to a date and/or time value, reading and writing it in the form the node's
 * metadata declares: a string in the configured pattern, a native DateTime, or a tick count.
 * SetDate and SetTime each replace one half of the current value and keep the other half from
 * GetDateTime. They then check the result against the NoPast and NoFuture bits and either report a
 * rejection through the parent's ShowMessage or pass the combined value to SetDateTime.
 * SetDateTime wraps the write in a transaction. InputFlags also drives the Date and Time
 * properties that say which halves are editable.
 */
using System;
using System.Globalization;

using VelriRen.Data;
using VelriRen.Data.Node;
using VelriRen.Data.Unit;

namespace VelriRen.UI.Model
{
        // A UI Model item for Date and/or Time
    public class DateTimeItem : DataItem
    {

        /// <summary>
        /// Bits combine, so the default InputFlags of Date | Time has the value 3; NoPast and
        /// NoFuture are the bits SetDate and SetTime test.
        /// </summary>
        [Flags]
        public enum Flags
        {
            None = 0,
            Date = 1,
            Time = 2,
            NoPast = 4,
            READONLY = 16,
            NoFuture = 8
        }

        /// <summary>
        /// Round-trip pattern with millisecond precision and a signed hours:minutes UTC offset,
        /// always parsed and written with the invariant culture.
        /// </summary>
        public const string DEFAULT_FORMAT = "yyyy-MM-dd'T'HH':'mm':'ss.fffzzz";

        /// <summary>
        /// Consulted only when the node is a string or has no metadata; it is also passed into
        /// clones and written out by GetAsNode.
        /// </summary>
        private string dataFormat;  // Datetime data storage format


        public DateTimeItem(string id = null, string dataPath = null, string format = DEFAULT_FORMAT) : base(id, dataPath)
        {
            dataFormat = format;
        }

        // Required to override this method
        public override ViewItem CloneDef(ViewItem vi = null)
        {
            DateTimeItem ti;
            if (vi == null)
            {
                // A fresh clone keeps the same id, path and format, then base.CloneDef fills in
                // the inherited part and InputFlags is copied last.
                ti = new DateTimeItem(Id, DataPath, dataFormat);
            }
            else
            {
                // A target passed in must already be a DateTimeItem, otherwise the cast throws
                // InvalidCastException.
                ti = (DateTimeItem)vi;
            }
            base.CloneDef(ti);
            ti.InputFlags = InputFlags;
            return ti;

        }

        // Save the instance data (the item definition is obtained directly from the device) 
        public override IGroupNode GetAsNode()
        {
            IGroupNode gn = base.GetAsNode();
            // Date and Time go in as booleans derived from InputFlags, and InputFlags itself goes
            // in as its enum text, e.g. "Date, Time" for the default value 3.
            gn.AddNode(new DataValueNode("Date", Date), false);
            gn.AddNode(new DataValueNode("Time", Time), false);

            gn.AddNode(new DataValueNode("InputFlags", InputFlags.ToString()), false);
            gn.AddNode(new DataValueNode("dataFormat", dataFormat), false);
            return gn;
        }

        public Boolean Date { get { return (InputFlags & Flags.Date) != 0; } }

        public Boolean Time { get { return (InputFlags & Flags.Time) != 0; } }

        public Flags InputFlags { get; set; } = Flags.Date | Flags.Time;

        public DateTime GetDateTime()
        {
            // With no bound node the default DateTime (tick 0) comes back, so SetDate or SetTime
            // then combine against midnight of year 1.
            if (!modelHandle.HasNode)
                return new DateTime();
            try
            {
                // Missing metadata is treated like a string node.
                if (MetaData == null || MetaData.DataType == MetaType.STRING)
                {
                    string dts = modelHandle.GetString();
                    if (dts == null || dts == "")
                        return new DateTime();
                    // The text must match dataFormat exactly, and the offset it carries is
                    // honoured before conversion to local time; a mismatch throws FormatException,
                    // which is caught below and yields the default DateTime.
                    return DateTimeOffset.ParseExact(dts, dataFormat, CultureInfo.InvariantCulture).LocalDateTime;              
                }
                else if (MetaData.DataType == MetaType.DATETIME)
                {
                    return modelHandle.GetDateTime();
                }
                else if (MetaData.DataType == MetaType.LONG)
                {
                    // LONG nodes hold raw ticks, matching SetDateTime, which writes dt.Ticks; the
                    // value comes back with Kind Unspecified.
                    return new DateTime(modelHandle.GetLong());
                }
            }
            catch (Exception) {}
            // Reached after any read or parse failure, or when the metadata type is none of the
            // three handled types.
            return new DateTime();
        }

        public void SetDateTime(DateTime dt)
        {
            // For any metadata type other than string, DATETIME or LONG, the node is left
            // unchanged and no transaction is started.
            if (MetaData == null || MetaData.DataType == MetaType.STRING)
            {
                // DateTimeOffset takes the local offset for Local or Unspecified input and a zero
                // offset for Utc input, and the stored string carries that offset.
                DateTimeOffset offs = new DateTimeOffset(dt);
                modelHandle.StartTransaction(this);
                modelHandle.SetValue(null, offs.ToString(dataFormat));
                modelHandle.CommitTransaction();
            }
            else if (MetaData.DataType == MetaType.DATETIME)
            {
                modelHandle.StartTransaction(this);
                modelHandle.SetValue(null, dt);
                modelHandle.CommitTransaction();
            }
            else if (MetaData.DataType == MetaType.LONG)
            {
                modelHandle.StartTransaction(this);
                modelHandle.SetValue(null, dt.Ticks);
                modelHandle.CommitTransaction();
            }
        }

        public bool SetDate(DateTime newDate)
        {
            string msg = null;
            DateTime current = GetDateTime();
            // Utc and Unspecified input are both treated as UTC by ToLocalTime, so the calendar
            // day that is kept is the local one.
            if (newDate.Kind != DateTimeKind.Local)
                newDate = newDate.ToLocalTime();
            // Keeps the stored hour, minute and second and drops milliseconds; e.g. a picked day
            // of the 5th with a stored 14:30:10 becomes the 5th at 14:30:10 local.
            DateTime combined = new DateTime(newDate.Year, newDate.Month, newDate.Day,current.Hour, current.Minute, current.Second, DateTimeKind.Local);
            // NoPast is tested first against the clock at call time, so with both bits set a past
            // value gets the only-future message and a future value gets the only-past message.
            if ((InputFlags & Flags.NoPast) != 0 && combined < DateTime.Now)
                msg = LibStrings.common_form_onlyfuture;
            else if ((InputFlags & Flags.NoFuture) != 0 && combined > DateTime.Now)
                msg = LibStrings.common_form_onlypast;

            if(msg != null)
            {
                Parent.ShowMessage(LibStrings.common_form_invalid, msg);
                return false;
            }

            // Reached only when neither restriction rejected the value; true tells the caller the
            // input was accepted.
            SetDateTime(combined);
            return true;    
        }


        public bool SetTime(TimeSpan newTime)
        {
            string msg = null;
            DateTime current = GetDateTime();
            // Only the Hours, Minutes and Seconds components of the span are used, so a Days part
            // is ignored; e.g. 1.02:15:00 sets 02:15:00 on the stored date.
            DateTime combined = new DateTime(current.Year, current.Month, current.Day, newTime.Hours, newTime.Minutes, newTime.Seconds, DateTimeKind.Local);
            // Uses the same past and future checks as SetDate, applied to the day kept from the
            // stored value.
            if ((InputFlags & Flags.NoPast) != 0 && combined < DateTime.Now)
                msg = LibStrings.common_form_onlyfuture;
            else if ((InputFlags & Flags.NoFuture) != 0 && combined > DateTime.Now)
                msg = LibStrings.common_form_onlypast;

            if (msg != null)
            {
                Parent.ShowMessage(LibStrings.common_form_invalid ,msg);
                return false;
            }

            SetDateTime(combined);
            return true;
        }

    }


}
