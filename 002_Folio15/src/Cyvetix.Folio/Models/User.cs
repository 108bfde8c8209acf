/*
 * SQLite row for an app user that also serves as a form value source. The four built-in field ids
 * map to columns; any other id is stored as a field element in XML kept in FieldData.
 * EnsureFieldDom parses that XML into _fieldDom on demand. SetValue writes it back to FieldData
 * and drops the parsed copy, so FieldData stays the single stored form. FormatString uses the same
 * lookups to fill {name} placeholders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cymetra.SQLite;
using Cyvetix.Folio.Forms;
using System.Xml.Linq;
using System.Text.RegularExpressions;

namespace Cyvetix.Folio.Models
{
    public class User : IFormValueDictionary
    {
        /// <summary>
        /// Parsed cache of FieldData; null means it must be parsed again before the next lookup.
        /// </summary>
        private XDocument _fieldDom;

        [PrimaryKey,AutoIncrement]
        public int ID { get; set; }

        public string FirstName { get; set; }
        public string LastName { get; set; }

        public string UserName { get; set; }
        public string Password { get; set; }
        public string FieldData { get; set; }

        public byte[] AvatarData { get; set; }
        
        [Ignore]
        public string FullName
        {
            get { return FirstName + " " + LastName; }
        }

        [Ignore]
        public Cymetra.UI.Image Avatar 
        {
            get
            {
                if (AvatarData == null) return Cymetra.UI.Image.FromFile("Images/User/DefaultIconLarge.jpg");
                return Cymetra.UI.Image.FromByteArray(AvatarData);
            }
            set
            {
                if (value != null) AvatarData = value.ToByteArray();
                else AvatarData = null;
            }

        }
        
        [Ignore]
        public bool IsInitialized
        {
            get { return !string.IsNullOrEmpty(this.UserName); }
        }

        public List<Credential> GetCredentials()
        {
            var store = new Stores.Credentials();
            return store.GetByUserId(this.ID);
        }

        /// <summary>
        /// Fetches the full list first, then deletes each credential one by one through a separate
        /// store instance.
        /// </summary>
        public void ClearCredentials()
        {
            var store = new Stores.Credentials();
            var list = this.GetCredentials();

            foreach (var cred in list)
            {
                store.Delete(cred);
            }
        }

        #region IFormValueDictionary Members

        /// <summary>
        /// Whitespace-only values count as missing.
        /// </summary>
        public bool HasValue(string id)
        {
            return !string.IsNullOrWhiteSpace(this.GetValue(id));
        }

        public string GetValue(string id)
        {
            // Lowercasing makes lookups case-insensitive, matching SetValue, which stores ids
            // lowercased; unlike SetValue, a null id throws here.
            id = id.ToLower();

            switch (id)
            {
                case "firstname":
                    return this.FirstName;
                case "lastname":
                    return this.LastName;
                case "username":
                    return this.UserName;
                case "password":
                    return this.Password;
            }

            this.EnsureFieldDom();

            // An unknown id returns the empty string, not null.
            XElement el = this._fieldDom.Element("fields").Elements("field").Where(a => a.Attribute("id").Value == id).FirstOrDefault();

            if (el == null)
                return "";

            return el.Value;
        }

        public void SetValue(string id, string value)
        {
            // Null or empty ids are ignored without error.
            if (string.IsNullOrEmpty(id))
                return;

            id = id.ToLower();

            switch (id)
            {
                case "firstname":
                    this.FirstName = value;
                    return;
                case "lastname":
                    this.LastName = value;
                    return;
                case "username":
                    this.UserName = value;
                    return;
                case "password":
                    this.Password = value;
                    return;
            }

            // Example: SetValue("Phone", "555") lowercases the id to phone and, if absent, appends
            // a field element with id phone under the fields root. It then sets the text 555,
            // serializes the document into FieldData and clears the cache. A null value throws
            // when assigned to the element.
            this.EnsureFieldDom();

            XElement el = this._fieldDom.Element("fields").Elements("field").Where(a => a.Attribute("id").Value == id).FirstOrDefault();

            if (el == null)
            {
                el = new XElement("field", new XAttribute("id", id));
                _fieldDom.Element("fields").Add(el);
            }

            el.Value = value;

            // Writing back and dropping the cache keeps FieldData authoritative, so a later direct
            // assignment to FieldData is picked up on the next parse.
            this.FieldData = this._fieldDom.ToString();
            this._fieldDom = null;
        }

        /// <summary>
        /// Returns the ids of stored extra fields in document order, skipping elements whose id is
        /// missing or blank.
        /// </summary>
        public List<string> GetAdditionalFields()
        {
            List<string> fields = new List<string>();
            this.EnsureFieldDom();

            var fieldEls = this._fieldDom.Element("fields").Elements("field");

            if (fieldEls != null)
            {
                foreach (var el in fieldEls)
                {
                    var idAttr = el.Attributes().Where(a => a.Name == "id").FirstOrDefault();

                    if (idAttr != null && !string.IsNullOrWhiteSpace(idAttr.Value))
                    {
                        fields.Add(idAttr.Value);
                    }
                }
            }

            return fields;
        }

        /// <summary>
        /// Builds a lookup of the built-in name fields and extra field values, then replaces each
        /// {name} with the value for its lowercased name. Unknown names stay as written. Example:
        /// "Hi {FirstName}" with FirstName Ann gives "Hi Ann", while {x} and {password} are left
        /// unchanged.
        /// </summary>
        public string FormatString(string input)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("firstname", this.GetValue("firstname"));
            parameters.Add("lastname", this.GetValue("lastname"));
            parameters.Add("username", this.GetValue("username"));

            var fields = this.GetAdditionalFields();

            foreach (var field in fields)
            {
                parameters.Add(field, this.GetValue(field));
            }

            // find all occurrences of {name} in the string and replace
            string result = Regex.Replace(input, @"\{(.+?)\}", delegate(Match m) { string value; return parameters.TryGetValue(m.Groups[1].Value.ToLower(), out value) ? value : m.Value; });

            return result;
        }
        #endregion


        /// <summary>
        /// Starts with ID 0 and empty strings rather than nulls, so FullName, GetValue and
        /// EnsureFieldDom work on a fresh user.
        /// </summary>
        public User()
        {
            ID = 0;
            FirstName = "";
            LastName = "";
            UserName = "";
            Password = "";
            FieldData = "";
        }

        /// <summary>
        /// Empty FieldData is replaced with an empty fields root, so the lookups always find a
        /// fields element; malformed XML makes Parse throw.
        /// </summary>
        private void EnsureFieldDom()
        {
            if (_fieldDom == null)
            {
                if (string.IsNullOrEmpty(FieldData))
                    FieldData = "<fields />";

                _fieldDom = XDocument.Parse(this.FieldData);
            }
        }
    }
}
