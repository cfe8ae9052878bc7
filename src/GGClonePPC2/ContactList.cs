/*
 * Keeps the contact roster in one DataTable whose columns are defined in the constructor and keyed
 * jointly by nickname and number. Rows come in through AddContact, either one at a time or in bulk
 * from semicolon-separated text via ImportContacts, and each single add raises ContactAdded with
 * the new row. During an import, the shared preventRaiseAddEvent flag suppresses the per-row
 * event, and one event with a null row is raised at the end instead. SetAllOffline resets the
 * presence columns on every row, and the table itself is exposed through Dt.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;
using static GGdotNet.GGLite;

namespace GGClonePPC2
{
    [Serializable()]
    public class ContactList
    {
        /// <summary>
        /// Backing table for every contact; the Dt setter can replace it, after which all methods
        /// act on the new table.
        /// </summary>
        DataTable dt = new DataTable("ContactList");

        /// <summary>
        /// When true, AddContact inserts rows without raising ContactAdded; only ImportContacts
        /// sets it.
        /// </summary>
        bool preventRaiseAddEvent = false;
        #region Event
        /// <summary>
        /// Carries the row just added, or null when a bulk import has finished.
        /// </summary>
        public class ContactAddedEA : EventArgs
        {
            DataRow dr;
            #region Constructor
            public ContactAddedEA(DataRow dr)
            {
                this.dr = dr;
            }
            #endregion

            public DataRow Dr
            {
                get { return dr; }
            }
        }

        public delegate void ContactAddedDelegate(Object sender, ContactAddedEA args);

        public event ContactAddedDelegate ContactAdded;

        /// <summary>
        /// Raises ContactAdded only when a handler is attached, passing this list as sender.
        /// </summary>
        public void OnContactAdded(ContactAddedEA args)
        {
            if (ContactAdded != null)
            {
                ContactAdded(this, args);
            }
        }
        #endregion
        #region Constructor
        public ContactList()
        {
 	        this.dt.Columns.Add("ggnumber", typeof(Int32));
            this.dt.Columns.Add("nickname", typeof(string));
            this.dt.Columns.Add("notifyStatus", typeof(GGdotNet.GGLite.GGNotifyUserStatusEnum));
            this.dt.Columns.Add("surname", typeof(string));
            this.dt.Columns.Add("firstname", typeof(string));
            this.dt.Columns.Add("email", typeof(string));
            this.dt.Columns.Add("phone", typeof(string));
            this.dt.Columns.Add("mobilePhone", typeof(string));
            this.dt.Columns.Add("status", typeof(GGdotNet.GGLite.GGUserStatusEnum));
            this.dt.Columns.Add("statusDescription", typeof(string));
            // These defaults let a row be added without presence data; they are the same values
            // SetAllOffline writes back.
            this.dt.Columns["statusDescription"].DefaultValue = "";
            this.dt.Columns.Add("statusReturnTime", typeof(DateTime));
            this.dt.Columns["statusReturnTime"].DefaultValue = DateTime.MinValue;
            // Composite key: one number may appear under two nicknames, but adding an identical
            // nickname and number pair throws ConstraintException inside AddContact.
            this.dt.PrimaryKey=new DataColumn[] { this.dt.Columns["nickname"],this.dt.Columns["ggnumber"]};
        }
        #endregion
        #region Methods
        /// <summary>
        /// Returns the inserted row, or null when the table rejects it with a ConstraintException,
        /// such as a repeated nickname and number pair; in that case no event is raised.
        /// </summary>
        public DataRow AddContact(int ggnumber, string nickname, GGdotNet.GGLite.GGNotifyUserStatusEnum notifyStatus, string surname, string firstname, string email, string phone, string mobilePhone)
        {
            try
            {
                DataRow dr = this.dt.NewRow();
                dr["ggnumber"] = ggnumber;
                dr["nickname"] = nickname;
                // New contacts start as not available until presence data arrives.
                dr["status"] = GGUserStatusEnum.usNotAvailable;

                dr["notifyStatus"] = notifyStatus;
                dr["surname"] = surname;
                dr["firstname"] = firstname;
                dr["email"] = email;
                dr["phone"] = phone;
                dr["mobilePhone"] = mobilePhone;
                this.dt.Rows.Add(dr);

                // The event fires only after the row is in the table, so handlers can already find
                // it there.
                if (!preventRaiseAddEvent)
                {
                    this.OnContactAdded(new ContactAddedEA(dr));
                }

                return dr;
            }
            catch (ConstraintException)
            {
            }
            return null;
        }
        public DataRow AddContact(int ggnumber, string nickname, GGdotNet.GGLite.GGNotifyUserStatusEnum notifyStatus)
        {
            // Convenience overload that fills all personal fields with empty strings.
            return AddContact(ggnumber, nickname, notifyStatus, "", "", "", "", "");
        }

        public void RemoveContact(DataRow contact)
        {
            this.dt.Rows.Remove(contact);
        }
        /// <summary>
        /// Linear scan that returns the first row whose number matches, or null when none does;
        /// because the key also includes the nickname, later rows with the same number are never
        /// returned.
        /// </summary>
        public DataRow GetContact(int ggnumber)
        {
            foreach (DataRow dr in dt.Rows)
            {
                if(int.Parse(dr["ggnumber"].ToString())==ggnumber) return dr;
            }
   
            return null;
        }
        public void ImportContacts(string data)
        {
            // Lines must be separated by CRLF; the loop starts at index one, so the first line is
            // treated as a header and skipped.
            string[] lines = Regex.Split(data, "\r\n", RegexOptions.Multiline);
            preventRaiseAddEvent = true;

            for (int i = 1; i < lines.Length; i++)
            {
                String line = lines[i];
                string[] values = line.Split(';');
                int ggnumber;
                // Only lines with at least 13 fields and a numeric field 6 are imported; all
                // others are skipped silently.
                if (values.Length > 12 && int.TryParse(values[6], out ggnumber))
                {
                    // Field 12 equal to "0" marks a friend and anything else a buddy; for example,
                    // a line whose field 12 is "1" gets nusBuddy.
                    bool friendly = values[12] == "0";
                    GGNotifyUserStatusEnum gStatus = GGNotifyUserStatusEnum.nusBuddy;
                    if (friendly)
                    {
                        gStatus = GGNotifyUserStatusEnum.nusFriend;
                    }
                    // The field at index 13 is optional and becomes the phone, while field 4 is
                    // stored as mobilePhone, field 0 as first name, 1 as surname, 3 as nickname
                    // and 7 as email.
                    string phone = values.Length > 13 ? values[13] : "";
                    // A duplicate makes AddContact return null, which is ignored, so the import
                    // continues.
                    AddContact(ggnumber, values[3],gStatus, values[1], values[0], values[7], phone, values[4]);
                }
            }
            preventRaiseAddEvent = false;
            // A single event with a null row tells listeners to refresh after the whole batch.
            this.OnContactAdded(new ContactAddedEA(null));
        }
        /// <summary>
        /// Resets presence on every row to the same values a newly added row gets.
        /// </summary>
        public void SetAllOffline()
        {
            foreach (DataRow dr in dt.Rows)
            {
                dr["status"] = GGUserStatusEnum.usNotAvailable;
                dr["statusDescription"] = "";
                dr["statusReturnTime"] = DateTime.MinValue;
            }
        }
        #endregion
        #region Properities
        public DataTable Dt
        {
            get { return dt; }
            set { dt = value; }
        }
        #endregion
    }
}
