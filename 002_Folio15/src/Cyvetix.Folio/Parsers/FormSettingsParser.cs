/*
 * Fills a caller-owned FormSettings with its id and one FormField for each field child of a
 * "fields" element. Each field's type text is matched case-insensitively against a fixed set, and
 * anything else, including a missing attribute, becomes String. List fields also collect the text
 * of their value children. A null root returns true with nothing loaded, while an exception is
 * logged and returns false.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Cyvetix.Folio.Api;
using Cyvetix.Folio.Forms;

namespace Cyvetix.Folio.Parsers
{
	public class FormSettingsParser : ParserBase
	{
		public bool LoadFromXml(XElement root, string packageId, string packagePath, ref FormSettings settings)
		{
			try {
				if(root != null) {
					settings.Id = LoadAttribute(root, "id", false, "");

					foreach(XElement node in TryParseItems(root.Element("fields"), "field")) {
						FormField field = new FormField();

						// XElement.Value joins the text of every descendant, so when the field has
						// child elements their text is included here as well; a label child
						// replaces this value further down.
						field.Label = node.Value;
						field.Id = LoadAttribute(node, "id", false, "");
						field.Optional = LoadAttributeAsBool(node, "optional", false, false);
						field.Placeholder = LoadAttribute(node, "placeholder", false, "");
						field.Form = LoadAttribute(node, "form", false, "");

						// "EMAIL" and "email" both map to Email, and an unrecognised value such as
						// "date" falls to the default branch and becomes String.
						string type = LoadAttribute(node, "type", false, "string").ToLower();
						switch(type) {
							case "capital":
								field.Type = FormFieldType.CapitalString;
								break;
							case "email":
								field.Type = FormFieldType.Email;
								break;
							case "emails":
								field.Type = FormFieldType.Emails;
								break;
							case "phone":
								field.Type = FormFieldType.Phone;
								break;
							case "password":
								field.Type = FormFieldType.Password;
								break;
							case "number":
								field.Type = FormFieldType.Number;
								break;
							case "heading":
								field.Type = FormFieldType.Heading;
								break;
							case "form":
								field.Type = FormFieldType.Form;
								break;
							case "list":
								field.Type = FormFieldType.List;
								break;
							case "memo":
								field.Type = FormFieldType.Memo;
								break;
							default:
								field.Type = FormFieldType.String;
								break;
						}

						// The current label is passed as the fallback, so the element text is kept
						// when there is no label child.
						field.Label = LoadChildValue(node, "label", false, field.Label);
						field.Default = LoadChildValue(node, "default", false, "");

						// Value children are read only for List fields and are ignored on every
						// other type.
						if(field.Type == FormFieldType.List) {
							foreach(XElement value in TryParseItems(node, "value")) {
								field.Values.Add(value.Value);
							}
						}

						settings.Fields.Add(field);
					}
				}

				return true;
			} catch(Exception ex) {
				Diagnostics.WriteWarning("FormSettings threw exception '{0}'", ex.Message);
			}

			return false;
		}
	}
}
