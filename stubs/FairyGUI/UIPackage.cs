// Stands in for FairyGUI's UIPackage, PackageItem and UIObjectFactory. A package is read from its description
// (an XML file: components with their kind, controllers, children and transitions, no art); creating a component
// makes the class registered for its URL, builds its controllers, children and transitions, lets its base kind
// find its named parts, then calls ConstructFromXML.
using System;
using System.Collections.Generic;
using System.IO;
using FairyGUI.Utils;

namespace FairyGUI
{
	internal class PackageItem
	{
		public UIPackage owner;
		public string id;
		public string name;
		/// <summary>Component, Button, Label, ProgressBar, Slider, ScrollBar or ComboBox.</summary>
		public string objectType;
		public XML componentData;

		public string url
		{
			get { return "ui://" + owner.id + id; }
		}
	}

	public class UIPackage
	{
		static Dictionary<string, UIPackage> _packageInstById = new Dictionary<string, UIPackage>();
		static Dictionary<string, UIPackage> _packageInstByName = new Dictionary<string, UIPackage>();
		string _id;
		string _name;
		Dictionary<string, PackageItem> _itemsById = new Dictionary<string, PackageItem>();
		Dictionary<string, PackageItem> _itemsByName = new Dictionary<string, PackageItem>();

		internal string id
		{
			get { return _id; }
		}

		/// <summary>Adds the package described at path (".xml" may be left off); a bare name is looked for in data/UI beside the program.</summary>
		public static UIPackage AddPackage(string descFilePath)
		{
			string file = FindDescription(descFilePath);
			if (file == null)
				throw new FileNotFoundException("FairyGUI package description not found: " + descFilePath);
			UIPackage pkg = new UIPackage();
			pkg.Load(new XML(File.ReadAllText(file)));
			UIPackage old;
			if (_packageInstById.TryGetValue(pkg._id, out old))
				return old;
			_packageInstById[pkg._id] = pkg;
			_packageInstByName[pkg._name] = pkg;
			return pkg;
		}

		static string FindDescription(string path)
		{
			string dir = Path.Combine(AppContext.BaseDirectory, "data", "UI");
			string[] candidates = { path, path + ".xml", Path.Combine(dir, Path.GetFileName(path)), Path.Combine(dir, Path.GetFileName(path) + ".xml") };
			foreach (string c in candidates)
			{
				if (File.Exists(c))
					return c;
			}
			return null;
		}

		void Load(XML xml)
		{
			_id = xml.GetAttribute("id");
			_name = xml.GetAttribute("name");
			foreach (XML e in xml.Elements())
			{
				PackageItem pi = new PackageItem();
				pi.owner = this;
				pi.id = e.GetAttribute("id");
				pi.name = e.GetAttribute("name");
				pi.objectType = e.GetAttribute("kind", "Component");
				pi.componentData = e;
				_itemsById[pi.id] = pi;
				_itemsByName[pi.name] = pi;
			}
		}

		static UIPackage GetByName(string name)
		{
			UIPackage pkg;
			_packageInstByName.TryGetValue(name, out pkg);
			return pkg;
		}

		PackageItem GetItem(string itemId)
		{
			PackageItem pi;
			_itemsById.TryGetValue(itemId, out pi);
			return pi;
		}

		PackageItem GetItemByName(string resName)
		{
			PackageItem pi;
			_itemsByName.TryGetValue(resName, out pi);
			return pi;
		}

		public static GObject CreateObject(string pkgName, string resName)
		{
			UIPackage pkg = GetByName(pkgName);
			// In this stub a package that has not been added throws here, while FairyGUI returns
			// null.
			if (pkg == null)
				throw new InvalidOperationException("FairyGUI package not added: " + pkgName);
			PackageItem pi = pkg.GetItemByName(resName);
			return pi != null ? pkg.CreateObject(pi) : null;
		}

		/// <summary>Creates the object of a url "ui://" + package id + item id.</summary>
		public static GObject CreateObjectFromURL(string url)
		{
			PackageItem pi = GetItemByURL(url);
			return pi != null ? pi.owner.CreateObject(pi) : null;
		}

		static PackageItem GetItemByURL(string url)
		{
			if (url == null || !url.StartsWith("ui://"))
				return null;
			foreach (UIPackage pkg in _packageInstById.Values)
			{
				if (url.Length > 5 + pkg._id.Length && string.CompareOrdinal(url, 5, pkg._id, 0, pkg._id.Length) == 0)
					return pkg.GetItem(url.Substring(5 + pkg._id.Length));
			}
			return null;
		}

		GObject CreateObject(PackageItem pi)
		{
			GComponent obj = (GComponent)UIObjectFactory.NewObject(pi);
			obj.packageItem = pi;
			XML xml = pi.componentData;
			obj.opaque = xml.GetAttribute("opaque") != "false";
			if (xml.GetAttribute("overflow") == "scroll" && obj.scrollPane == null)
				obj.scrollPane = new ScrollPane(obj);
			foreach (XML e in xml.Elements())
			{
				if (e.name == "controller")
				{
					List<string> pages = new List<string>();
					string names = e.GetAttribute("pageNames");
					if (names != null)
						pages.AddRange(names.Split(','));
					for (int i = pages.Count, n = e.GetAttributeInt("pageCount"); i < n; i++)
						pages.Add(string.Empty);
					obj.AddController(new Controller(e.GetAttribute("name"), pages));
				}
				else if (e.name == "transition")
				{
					Transition t = new Transition(obj);
					t.name = e.GetAttribute("name");
					float d;
					if (float.TryParse(e.GetAttribute("duration"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out d))
						t.duration = d;
					obj.AddTransition(t);
				}
				else
				{
					GObject child = obj.AddChild(CreateChild(e));
					if (e.GetAttribute("selectionController") != null)
						((GList)child).selectionController = obj.GetController(e.GetAttribute("selectionController"));
				}
			}
			obj.ConstructExtension(xml);
			obj.ConstructFromXML(xml);
			return obj;
		}

		GObject CreateChild(XML e)
		{
			GObject child;
			if (e.name == "component")
			{
				PackageItem pi = GetItem(e.GetAttribute("src"));
				if (pi == null)
					throw new InvalidOperationException("Unknown component " + e.GetAttribute("src") + " in package " + _name);
				child = CreateObject(pi);
			}
			else
				child = UIObjectFactory.NewObject(e.name);
			child.name = e.GetAttribute("name");
			child.visible = e.GetAttribute("visible") != "false";
			GComboBox combo = child as GComboBox;
			if (combo != null && e.GetAttribute("items") != null)
			{
				combo.items = e.GetAttribute("items").Split(',');
				combo.values = e.GetAttribute("values", e.GetAttribute("items")).Split(',');
			}
			GList list = child as GList;
			if (list != null)
			{
				list.defaultItem = e.GetAttribute("defaultItem");
				string mode = e.GetAttribute("selectionMode");
				if (mode != null)
					list.selectionMode = (ListSelectionMode)Enum.Parse(typeof(ListSelectionMode), mode);
				foreach (XML item in e.Elements())
				{
					GObject obj = list.AddItemFromPool(item.GetAttribute("url"));
					obj.name = item.GetAttribute("name", obj.name);
					string title = item.GetAttribute("title");
					if (title != null)
						obj.text = title;
				}
			}
			return child;
		}
	}

	public static class UIObjectFactory
	{
		static Dictionary<string, Type> _packageItemExtensions = new Dictionary<string, Type>();
		static Type _loaderType;

		/// <summary>Components at url are made as type (a class derived from their base kind).</summary>
		public static void SetPackageItemExtension(string url, Type type)
		{
			_packageItemExtensions[url] = type;
		}

		/// <summary>Loaders are made as type (derived from GLoader).</summary>
		public static void SetLoaderExtension(Type type)
		{
			_loaderType = type;
		}

		internal static GObject NewObject(PackageItem pi)
		{
			Type type;
			if (_packageItemExtensions.TryGetValue(pi.url, out type))
				return (GObject)Activator.CreateInstance(type);
			switch (pi.objectType)
			{
				case "Button":
					return new GButton();
				case "Label":
					return new GLabel();
				case "ProgressBar":
					return new GProgressBar();
				case "Slider":
					return new GSlider();
				case "ScrollBar":
					return new GScrollBar();
				case "ComboBox":
					return new GComboBox();
				default:
					return new GComponent();
			}
		}

		/// <summary>A plain object by its element name in a package description.</summary>
		internal static GObject NewObject(string type)
		{
			switch (type)
			{
				case "image":
					return new GImage();
				case "text":
					return new GTextField();
				case "richtext":
					return new GRichTextField();
				case "input":
					return new GTextInput();
				case "graph":
					return new GGraph();
				case "loader":
					return _loaderType != null ? (GObject)Activator.CreateInstance(_loaderType) : new GLoader();
				case "list":
					return new GList();
				case "group":
					return new GGroup();
				default:
					throw new ArgumentException("Unknown object type " + type);
			}
		}
	}
}
