using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel;
using static Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls.PolygonEditor;
using Britetec.VidosLite.ConfigManager.HttpServer.Exceptions;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;


namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
	/// <summary>
	/// Dictionary that raises PropertyChanged on writes through its indexer; Add and other base
	/// methods raise nothing.
	/// </summary>
	public class PropertyDict : Dictionary<string, string>, INotifyPropertyChanged
	{
		public new string this[string key]
		{
			get { return base[key]; }
			set
			{
				base[key] = value;
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(key));
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;
	}

	public class Polygon : IDisposable
	{
		public static string tr(string text) { return Translator.Translate("Polygon", text); }
		public byte Id = 0;

		public bool IsDefined { get { return IsPolygonDefined(Vertices); } }
		public enum PolygonTypeEn {Polygon=0, Polyline}
		public PolygonTypeEn Type { get; set; }
 
		public List<VertexUShort> Vertices = new List<VertexUShort>();

		/// <summary>
		/// Needs at least 3 points that differ from any single point. Example: A,A,A,B gives A two
		/// duplicates, 4-2 = 2 &lt; 3, so it is not defined.
		/// </summary>
		public static bool IsPolygonDefined(List<VertexUShort> Vertices)
		{
			if (Vertices.Count < 3)
				return false;

			Dictionary<int, int> duplicateVertices = new Dictionary<int, int>();
			for (int v = 0; v < Vertices.Count; v++)
			{
				duplicateVertices.Add(v, 0);
				for (int v1 = 0; v1 < Vertices.Count; v1++)
				{
					if ((v1 != v) && (Vertices[v] == Vertices[v1]))
						duplicateVertices[v]++;
				}
			}

			foreach (int duplicates in duplicateVertices.Values)
			{
				if ( (Vertices.Count - duplicates) < 3)
					return false;
			}
			return true;
		}

		/// <summary>
		/// Bool variable which should help to determine the polygon properties about if rectangulation mode is active or not
		/// </summary>
		public bool IsRect;

		/// <summary>
		/// Properites of the polygon, primary for initial data
		/// </summary>
		public PropertyDict Properties = new PropertyDict();

		/// <summary>
		/// Handler of the input property event
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Forwards property changes of the property dictionary
		/// </summary>
		private void OnPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			// Re-raised with the polygon as sender, so listeners can read the polygon's
			// Properties.
			PropertyChanged?.Invoke(this, args);
		}

		/// <summary>
		/// Constructor of the polygon
		/// </summary>
		public Polygon()
		{
			Properties.PropertyChanged+=OnPropertyChanged;
		}

		/// <summary>
		/// Constructor of the polygon
		/// </summary>
		/// <param name="id">Polygon ID</param>
		public Polygon(byte id)
			: this()
		{
			// This constructor chains to the default one, so property changes are
			// forwarded for polygons made this way.
			Id = id;
		}

		/// <summary>
		/// Constructor of polygon
		/// </summary>
		/// <param name="polygon">Polygon</param>
		public Polygon(Polygon polygon) 
			: this()
		{
			Id = polygon.Id;
			IsRect = polygon.IsRect;
			Type = polygon.Type;
			Vertices = new List<VertexUShort>();
			
			foreach (VertexUShort v in polygon.Vertices)
			{
				Vertices.Add(new VertexUShort(v));
			}
			
			// Uses Add, so copying raises no change events.
			foreach (var v in polygon.Properties)
			{
				Properties.Add(v.Key, v.Value);
			}
		}

		/// <summary>
		/// Constructor of polygon
		/// </summary>
		/// <param name="id">Id of the polygon</param>
		/// <param name="vertices">Vertex of the polygon</param>
		/// <param name="isRect">bool variable which sets active or unactive rectangulation mode</param>
		public Polygon(byte id, List<VertexUShort> vertices, bool isRect) 
			: this()
		{
			Id = id;
			Vertices = new List<VertexUShort>(vertices);
			IsRect = isRect;
		}

		/// <summary>
		/// Detaches and clears; polygon events are no longer raised afterwards.
		/// </summary>
		public void Dispose()
		{
			Properties.PropertyChanged -= OnPropertyChanged;
			Properties.Clear();
			PropertyChanged = null;
		}

		/// <summary>
		/// Convertor to string
		/// </summary>
		/// <returns>Return polygon converted to string</returns>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();

			sb.AppendFormat(tr("Polygon {0} defined {1}"), Id, IsDefined); 
			sb.Append(", ");
			sb.AppendFormat(tr("number of vertices {0}, vertices:"), Vertices.Count);
			foreach (VertexUShort v in Vertices)
			{
				sb.AppendFormat(" ({0},{1})", v.X, v.Y);
			}
			sb.Append(", ");

			sb.Append(tr("properties: "));
			foreach (KeyValuePair<string, string> kv in Properties)
			{
				sb.AppendFormat("{0}={1} ", kv.Key, kv.Value);
			}
			sb.Append(".");
			
			return sb.ToString();
		}
	}
}
