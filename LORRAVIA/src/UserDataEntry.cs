/*
 * Holds user-defined equations and stores them per project. Each UserDataEntry keeps an ID, a
 * name, equation text and a MathExpression parser, and its setters raise a change event carrying
 * the old and new values only when the value differs. UserDataSet keys entries by Name.
 * UserDataDetails owns that set and an ID-to-name map, hands out unused IDs from 2000 up, and
 * writes or reads the set as an XML document of UserDataEntry elements.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using MessagePack;
using Serilog;

namespace LORRAVIA
{
	public class UserDataEntry : PropertyChangedRaiser
	{
		public enum Origin { LOCAL = 0, REGISTRY = 1 }
		private Origin _equation_origin;
		private ulong _id;
		private string _name;
		private string _equation;

		public MathExpression parser;

		public UserDataEntry(Origin equation_origin, ulong id, string name, string equation, MathExpression parser)
		{
			_equation_origin = equation_origin;
			_id = id;
			_name = name;
			_equation = equation;
			this.parser = parser;
		}

		/// <summary>
		/// Copies fields directly, raising no events, and takes the given parser instead of the one
		/// held by other.
		/// </summary>
		public UserDataEntry(UserDataEntry other, MathExpression parser) 
		{
			_equation_origin = other._equation_origin;
			_id = other._id;
			_name = other._name;
			_equation = other._equation;
			this.parser = parser;

		}

		public Origin EquationOrigin { get { return _equation_origin; } set { if (value != _equation_origin) { var oldValue = _equation_origin; _equation_origin = value; RaisePropertyChanged(nameof(EquationOrigin), oldValue, value); } } }
		public ulong ID { get { return _id; } set { if (value != _id) { var oldValue = _id; _id = value; RaisePropertyChanged(nameof(ID), oldValue, value); } } }
		public string Name { get { return _name; } set { if (value != _name) { var oldValue = _name; _name = value; RaisePropertyChanged(nameof(Name), oldValue, value); } } }
		public string Equation { get { return _equation; } set { if (value != _equation) { var oldValue = _equation; _equation = value; RaisePropertyChanged(nameof(Equation), oldValue, value); } } }

		/// <summary>
		/// Each Item read passes the current value as its second argument. EquationOrigin is
		/// neither read nor written, so loaded entries keep the origin they were built with. A new
		/// parser is built from the loaded equation, and the out value of setExpression is
		/// discarded.
		/// </summary>
		public void fromXML(XObjectElement xParent, XDocumentWithMetadata xDoc)
		{
			ID = xParent.Item(nameof(ID), ID);
			Name = xParent.Item(nameof(Name), Name);
			Equation = xParent.Item(nameof(Equation), Equation);
			parser = new MathExpression();
			parser.setExpression(Equation, out _);
		}

		public XObjectElement toXML(XObjectElement xParent, XDocumentWithMetadata xDoc)
		{
			xParent.Item(nameof(ID), ID);
			xParent.Item(nameof(Name), Name);
			xParent.Item(nameof(Equation), Equation);
			return xParent;
		}

		/// <summary>
		/// Assigns through the property setters, so each value that differs from the field default
		/// goes through RaisePropertyChanged. The parser instance is shared with original.
		/// </summary>
		public UserDataEntry(UserDataEntry original) // specific for UserDataEntry; not problematic for others as have no internal references
		{
			// ID stuff resolved in the LORRAVIA project level, no need to worry about it here
			ID = original.ID;
			Name = original.Name;
			Equation = original.Equation;
			EquationOrigin = original.EquationOrigin;
			parser = original.parser;
		}


	}

	/// <summary>
	///  In keeping with the interface that the one that is now obsolete used.
	/// </summary>
	public class UserDataSet : LORRAVIAKeyedCollection<string, UserDataEntry>
	{
		protected override string GetKeyForItem(UserDataEntry item)
		{
			return item.Name;
		}
	}

	/// <summary>
	/// Compares ID, Name and Equation, ignoring origin and parser. The constant hash puts every
	/// entry in one bucket, so hash-based collections fall back to Equals for each entry.
	/// </summary>
	public class UserDataEqualityComparer : IEqualityComparer<UserDataEntry> // for testing
	{
		public bool Equals(UserDataEntry x, UserDataEntry y)
		{
			if(x.ID == y.ID && x.Name == y.Name && x.Equation == y.Equation)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		public int GetHashCode(UserDataEntry ude)
		{
			return 1; // don't use. 
		}
	}

	/// <summary>
	/// Contains all UserData information for one project. Will be enhanced as needed as degrees of freedom are added.
	/// </summary>
	public class UserDataDetails
	{
		public UserDataSet UserData { get; } = new UserDataSet();
		public Dictionary<ulong, string> UserDataIDToName { get; } = new Dictionary<ulong, string>();
		const ulong userDataStartID = 2000;
		/// <summary>
		/// Returns the smallest ID from 2000 up that no entry uses, rescanning the entries after
		/// each step; with IDs 2000, 2001 and 2005 it returns 2002.
		/// </summary>
		public ulong getNewUserID(IEnumerable<UserDataEntry> UserDataEntries)
		{
			ulong id = userDataStartID;
			bool idAlreadyUsed;
			do
			{
				idAlreadyUsed = false;
				foreach(UserDataEntry ude in UserDataEntries)
				{
					if(id == ude.ID)
					{
						idAlreadyUsed = true;
						break;
					}
				}
				if(idAlreadyUsed) id++;
			} while(idAlreadyUsed);
			return id;
		}

		// validating that the file exists --- making a new one, if necessary is part of Set SaveLocation
		public void SaveUserData(string path)
		{
			// Create makes or truncates the file and its handle is closed at once, so the
			// read-only check and the save below work on the path itself.
			using (var f = Alphaleonis.Win32.Filesystem.File.Create(path))
			{
				f.Close();
				if((File.GetAttributes(path) & FileAttributes.ReadOnly) != FileAttributes.ReadOnly) // if not Read Only
				{
					var doc = new XDocumentWithMetadata();
					var xpDoc = new XObjectElement("UserDataHeader", typeof(UserDataDetails));
					xpDoc.Add(new XObjectElement("DataPointsCount", typeof(int), UserData.Count));

					string xdocSaveLog;

					var xpUDEs = new XObjectElement("DataEntries", typeof(LORRAVIAKeyedCollection<string, UserDataEntry>));
					foreach(UserDataEntry ude in UserData)
					{
						xpUDEs.Add(ude.toXML(new XObjectElement(nameof(UserDataEntry), ude.GetType()), doc));
					}
					xpDoc.Add(xpUDEs);
					doc.Save(path, xpDoc, out xdocSaveLog);
				}
			}
		}

		public void LoadUserData(string path)
		{
			// A missing file leaves the data unchanged and logs nothing; only a failed load is
			// logged.
			if (File.Exists(path))
			{
				var doc = new XDocumentWithMetadata();
				XObjectElement xRoot = null;

				xRoot = doc.Load(path, out string xdocLoadLog);
				if (xRoot != null)
				{
					var count = xRoot.Item("DataPointsCount", 0);
					XObjectElement UDEsParent = xRoot.ObjectElement("DataEntries");
					if(UDEsParent != null && !UDEsParent.Equals(xRoot))
					{
						// Entries are appended to UserData rather than replacing it, and
						// UserDataIDToName.Add throws ArgumentException when a loaded ID is
						// already in the map.
						foreach(XObjectElement j in UDEsParent.ObjectElements())
						{
							// Each entry starts as LOCAL with ID 0 and empty text, and fromXML
							// then fills it.
							var tempUDE = new UserDataEntry(UserDataEntry.Origin.LOCAL, 0, string.Empty, 
								string.Empty, null);
							tempUDE.fromXML(j, doc);
							UserData.Add(tempUDE);
							UserDataIDToName.Add(tempUDE.ID, tempUDE.Name);
						}
					}

				}
				else
				{
					Log.Error("unable to load userdata due to: {xdocLoadLog}", xdocLoadLog);
				}
			}
		}
	}
}
