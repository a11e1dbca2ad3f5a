/*
 * Loads the camera's fire-detection configuration and its suggested fire mask, turns the packed
 * mask areas into editor polygons, and packs the edited polygons back into a mask that is written
 * to the device. Load starts two reads, and Resp handles each reply, counts it and then calls
 * CheckIO. The parameter reply fills m_opts and rebuilds the editor's polygons through
 * UpdateMasks. Changing a polygon's mode goes through OnPropertyChanged to AdaptProperties, which
 * sets its color and verification-time fields. Smoke and flame settings are tags inside m_opts,
 * read and written through GetProperty and SetProperty, and Save needs m_opts to have been filled
 * by an earlier Load.
 */
using System;
using System.Collections.Generic;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using System.Linq;

using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
	public class FireMaskParser : PolygonParser
	{
		public static string tr(string text) { return Translator.Translate("PolygonEditor", text); }

		#region Members and Types

		/// <summary>
		/// Keys shared by GetProperty, SetProperty and the polygon property dictionaries;
		/// PolygonModeEnabled holds "ModeEnabled", not its own field name.
		/// </summary>
		public class PMProperties
		{
			public const string FlameDetection = "FlameDetection";
			public const string FlameSensitivity = "FlameSensitivity";
			public const string FlameVerificationTime = "FlameVerificationTime";
			public const string SmokeDetection = "SmokeDetection";
			public const string SmokeSensitivity = "SmokeSensitivity";
			public const string SmokeVerificationTime = "SmokeVerificationTime";
			public const string SmokeVerificationTimeMin = "SmokeVerificationTimeMin";
			public const string SmokeVerificationTimeMax = "SmokeVerificationTimeMax";
			public const string SmokeVerificationTimeIncrement = "SmokeVerificationTimeIncrement";
			public const string FlameVerificationTimeMin = "FlameVerificationTimeMin";
			public const string FlameVerificationTimeMax = "FlameVerificationTimeMax";
			public const string FlameVerificationTimeIncrement = "FlameVerificationTimeIncrement";
			public const string AutoMask = "AutoMask";
			public const string AutoMaskAvailable = "AutoMaskAvailable";
			public const string Reset = "Reset";
			public const string PolygonModeEnabled = "ModeEnabled";
			public const string PolygonMinTime = "PolygonMinTime";
			public const string PolygonMaxTime = "PolygonMaxTime";
			public const string PolygonTimeIncrement = "PolygonTimeIncrement";
			public const string PolygonTimeVisible = "PolygonTimeVisible";
			public const string PolygonVerificationTime = "PolygonVerificationTime";
		}

		/// <summary>
		/// A value is stored in the high nibble of an area's second header byte and, as a decimal
		/// string, in a polygon's "PolygonMode" property; values above 15 would not fit the nibble.
		/// </summary>
		private enum MaskType
		{
			SensitivityMask = 0,
			FlameMask       = 1,
			SmokeMask       = 2,
			SmokeAndFlameMask = 3,
			SmokeVerificationArea = 4,
			FlameVerificationArea = 5,
		}
		#region Mask color by type

		/// <summary>
		/// AdaptProperties indexes this map by mask type, so a parsed mode outside 0 to 5 throws
		/// KeyNotFoundException.
		/// </summary>
		private static readonly Dictionary<UInt32, string> TypeColor = new Dictionary
			<UInt32, string>{
				{(UInt32)MaskType.SensitivityMask, "33000000"},
				{(UInt32)MaskType.FlameMask, "33bfc0c2"},
				{(UInt32)MaskType.SmokeMask, "33525F6B"},
				{(UInt32)MaskType.SmokeAndFlameMask, "33000000"},
				{(UInt32)MaskType.SmokeVerificationArea, "33005691"},
				{(UInt32)MaskType.FlameVerificationArea, "33008ECF"},
			};

		#endregion

		private const string ColorInactive = "33000000";

		private const string ColorSmokeMask = "33525F6B";

		private const string ColorFlameMask = "33bfc0c2";

		private const string ColorSmokeAndFlameMask = "33000000";
		
		private const string ColorSmokeVerificationArea = "33005691";

		private const string ColorFlameVerificationArea = "33008ECF";

		#region ModeDictionary

		private static readonly Dictionary<uint, ModeDescriptor> ModeDictionary = new Dictionary<uint, 
			ModeDescriptor>{{0, new ModeDescriptor(tr("disabled"), string.Empty)},
							{1, new ModeDescriptor(tr("enabled"), "active")}};
		#endregion

		/// <summary>
		/// Serves as both the TLV type and the TLV length, so a verification-time TLV header byte
		/// is (1 &lt;&lt; 4) | 1 = 0x11.
		/// </summary>
		private const byte CVerificationTime = 1;

		private const byte MaxFirePolyCount = 16;
		private const byte MaxFireNodes = 16;

		/// <summary>
		/// Filled from the VCAImgFireParameter reply and null until then; the tag getters below
		/// return null while it is null, but SetSuggestedMask, ResetConfig and Save dereference it
		/// directly.
		/// </summary>
		private VcaConfiguration m_opts;

		#endregion


		/// <summary>
		/// Constructor is defining ModeToUint and ModeFromUint
		/// </summary>
		public FireMaskParser()
		{
			// Any string that Boolean.TryParse reads as true becomes "1"; "false", empty or
			// unparsable text becomes "0".
			ModeToUint = val =>
							 {
								 bool res;
								 Boolean.TryParse(val, out res);
								 if (!res) return "0";
								 return "1";
							 };
			// An unparsable value leaves p at 0, so it maps to "False" like an explicit "0".
			ModeFromUint = val =>
							   {
								   UInt32 p;
								   UInt32.TryParse(val, out p);
								   return (p != 0) ? bool.TrueString : bool.FalseString;
							   };
		}
		#region Properties

		public override PolygonEditor.Mode Mode
		{
			get { return PolygonEditor.Mode.FireMask; }
		}

		public override IEnumerable<KeyValuePair<uint, ModeDescriptor>> Modes
		{
			get { return ModeDictionary; }
		}

		public override string SupportedModes
		{
			get { return "PolygonEnabled"; }
		}
		#endregion


		#region Polygon handling

		/// <summary>
		/// Only "PolygonMode" changes are handled; the color and time properties that
		/// AdaptProperties writes raise this event again but stop at the name check, so there is no
		/// recursion.
		/// </summary>
		protected override void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
		{
			var poly = sender as Polygon;

			if (poly == null) return;

			if (args.PropertyName != "PolygonMode") return;

			byte maskType;

			// Unparsable text leaves maskType at 0, which is treated as SensitivityMask.
			Byte.TryParse(poly.Properties["PolygonMode"], out maskType);
			AdaptProperties(poly,(MaskType)maskType);
		}

		/// <summary>
		/// Counts each reply before CheckIO: a failed mask read still counts as finished, marks the
		/// suggestion unavailable and stores an area-less mask, while any other failure counts as
		/// an error.
		/// </summary>
		protected override void Resp(string id, object val, ValueOptions vo)
		{
			if (vo.Error)
			{
				if (RcppUtil.IsEqualTag(id, RcppC.RA.VCAImgFireDetectionMask))
				{
					m_finished++;
					SetProperty(PMProperties.AutoMaskAvailable, bool.FalseString);
					m_suggested_mask = new VcaFireDetectionMask(new byte[] { 0 });
				}
				else
				{
					m_error++;
				}
			}
			else
			{
				if (!vo.IsReadOperation)
				{
					if (RcppUtil.IsEqualTag(id, RcppC.RA.VCAImgFireParameterWrite))
					{
						m_finished++;
					}
				}
				else
				{
					// Read replies are expected to carry a byte array.
					byte[] array = (byte[]) val;
					
					if (RcppUtil.IsEqualTag(id, RcppC.RA.VCAImgFireParameter))
					{
						m_finished++;
						// Each parameter reply replaces the whole configuration, and UpdateMasks
						// then rebuilds every polygon from its mask tag.
						m_opts = new VcaConfiguration((uint)VcaConfigTag.TargetEnum.CompatibilityLayer, array);
						UpdateMasks();

						// Without a range tag, a default VcaParameterRange supplies the limits.
						VcaParameterRange range = ParameterRange ??
							new VcaParameterRange();

						// The min, max and increment come from the verification time range.
						SetProperty(PMProperties.SmokeVerificationTimeMin, range.Min(VcaParameterRange.Type.SmokeVerificationTime).ToString());
						SetProperty(PMProperties.SmokeVerificationTimeMax, range.Max(VcaParameterRange.Type.SmokeVerificationTime).ToString());
						SetProperty(PMProperties.SmokeVerificationTimeIncrement, range.Increment(VcaParameterRange.Type.SmokeVerificationTime).ToString());
						SetProperty(PMProperties.FlameVerificationTimeMin, range.Min(VcaParameterRange.Type.FlameVerificationTime).ToString());
						SetProperty(PMProperties.FlameVerificationTimeMax, range.Max(VcaParameterRange.Type.FlameVerificationTime).ToString());
						SetProperty(PMProperties.FlameVerificationTimeIncrement, range.Increment(VcaParameterRange.Type.FlameVerificationTime).ToString());

						m_singleSelectionMode = false;
						m_keepIndex = false;
						m_rectMode = false;
						
						// Caps a fire mask at MaxFirePolyCount polygons of at most MaxFireNodes
						// nodes each.
						m_maxNodes = MaxFireNodes;
						m_maxPolyCount =  MaxFirePolyCount;
						m_convexOnly = false;
					}

					if (RcppUtil.IsEqualTag(id, RcppC.RA.VCAImgFireDetectionMask))
					{
						m_finished++;
						SetProperty(PMProperties.AutoMaskAvailable, bool.TrueString);
						m_suggested_mask = new VcaFireDetectionMask(array);
					}
				}
			}
			CheckIO();
		}

		/// <summary>
		/// Gives 0 when the property is missing or does not parse as a byte; for example "300"
		/// yields 0.
		/// </summary>
		private byte GetBytePropAsByte(Polygon polygon, string prop)
		{
			byte result=0;
			string strProp;
			if (polygon.Properties.TryGetValue(prop, out strProp))
			{
				Byte.TryParse(strProp, out result);
			}
			return result;
		}

		/// <summary>
		/// Computes the bytes one area needs: 2 header bytes, 4 per vertex, and 2 more for a
		/// verification area's time TLV. For example, 5 vertices of type 4 give 5*4 + 2 + 2 = 24. A
		/// polygon with no vertices gives 0, and Save skips such polygons.
		/// </summary>
		private UInt16 GetPolygonBufferSize(Polygon polygon)
		{
			if (polygon.Vertices.Count == 0)
				return 0;

			UInt16 res = (UInt16) (polygon.Vertices.Count*VertexUShort.Length + 2); // Number of vertices

			byte maskType = GetBytePropAsByte(polygon, "PolygonMode");

			if (maskType == (byte)MaskType.SmokeVerificationArea || maskType == (byte)MaskType.FlameVerificationArea)
				res += 2;			// TLV TimeToVerify

			return res;
		}

		/// <summary>
		/// Encodes one area in the layout that CreatePolygon reads; it returns null when the
		/// polygon has no vertices.
		/// </summary>
		protected override byte[] ToByteArray(Polygon polygon)
		{
			byte maskType = GetBytePropAsByte(polygon, "PolygonMode");
			var bufferSize = GetPolygonBufferSize(polygon) ;

			if (bufferSize == 0)
				return null;

			UInt16 noOfTlvs = 0;
			if (maskType == (byte)MaskType.SmokeVerificationArea || maskType == (byte)MaskType.FlameVerificationArea)
			{
				noOfTlvs = 1;
				bufferSize += 2;
			}
			var res = new byte[bufferSize];
			int pos = 0;
			// Stores the count minus 3; CreatePolygon masks six bits and adds 3 back, so 3 to 66
			// vertices survive the round trip.
			Buffer.SetByte(res, pos++, (byte) (polygon.Vertices.Count - 3));
			
			// For example, type 5 with one TLV gives 0x51.
			Buffer.SetByte(res, pos++, (byte) ((maskType << 4) | noOfTlvs));
			foreach (VertexUShort v in polygon.Vertices)
			{
				// Each vertex takes 4 bytes, X then Y, in the byte order produced by
				// ByteArrayValue.
				Buffer.BlockCopy(v.ByteArrayValue, 0, res, pos, VertexUShort.Length);
				pos += VertexUShort.Length;
			}

			if (noOfTlvs > 0)
			{
				// The per-polygon time goes into the single TLV byte after its 0x11 header.
				byte verificationTime = GetBytePropAsByte(polygon, PMProperties.PolygonVerificationTime);
				Buffer.SetByte(res, pos++, (byte)((CVerificationTime << 4) | CVerificationTime));
				Buffer.SetByte(res, pos++, verificationTime);
			}
			return res;
		}


		/// <summary>
		/// The editor is cleared before the tag check, so with no mask tag it ends up empty; the
		/// polygon ids are the area indices 0 to N-1.
		/// </summary>
		private void UpdateMasks()
		{
			m_editor.Clear();

			var mask = (VcaFireDetectionMask)m_opts.GetTag((uint)VcaConfigTag.TagEnum.ImgFireDetectionMask);

			if (mask == null)
				return;
			
			for (uint i= 0; i < mask.NumberOfAreas; i++)
			{
				// Each area starts at its own offset from the mask, and CreatePolygon advances
				// only this local copy.
				int pos = mask.GetImageAreaPos(i);
				Polygon polygon = CreatePolygon(mask.Payload, (byte)i, ref pos);
				m_editor.Add(polygon.Id, polygon);
			}
		}

		/// <summary>
		/// The base-class overload gives every polygon id 0.
		/// </summary>
		protected override Polygon CreatePolygon(byte[] arr, ref int start)
		{
			byte id = 0;
			return CreatePolygon(arr, id, ref start);
		}

		/// <summary>
		/// A verificationTime of 0 means the global smoke or flame time is used when that tag
		/// exists; a nonzero value read from the area wins. For non-verification types the time
		/// field is hidden and the passed value, usually 0, is stored. Every call resets
		/// PolygonEnabled to False.
		/// </summary>
		private void AdaptProperties(Polygon polygon, MaskType type, byte verificationTime = 0)
		{
			polygon.Properties["PolygonColor"] = TypeColor[(byte)type];
			polygon.Properties["PolygonEnabled"] = bool.FalseString;
			var range = ParameterRange ?? new VcaParameterRange();

			if (type == MaskType.SmokeVerificationArea)
			{
				if (verificationTime == 0 && SmokeDetection != null)
					verificationTime = ((VcaConfigFireDetection)SmokeDetection).VerificationTime;

				polygon.Properties[PMProperties.PolygonTimeVisible] = bool.TrueString;
				polygon.Properties[PMProperties.PolygonMinTime] = range.Min(VcaParameterRange.Type.SmokeVerificationTime).ToString();
				polygon.Properties[PMProperties.PolygonMaxTime] = range.Max(VcaParameterRange.Type.SmokeVerificationTime).ToString();
				polygon.Properties[PMProperties.PolygonTimeIncrement] = range.Increment(VcaParameterRange.Type.SmokeVerificationTime).ToString();
			}
			else if (type == MaskType.FlameVerificationArea)
			{
				if (verificationTime == 0 && FlameDetection != null)
					verificationTime = ((VcaConfigFireDetection)FlameDetection).VerificationTime;
				
				polygon.Properties[PMProperties.PolygonTimeVisible] = bool.TrueString;
				polygon.Properties[PMProperties.PolygonMinTime] = range.Min(VcaParameterRange.Type.FlameVerificationTime).ToString();
				polygon.Properties[PMProperties.PolygonMaxTime] = range.Max(VcaParameterRange.Type.FlameVerificationTime).ToString();
				polygon.Properties[PMProperties.PolygonTimeIncrement] = range.Increment(VcaParameterRange.Type.FlameVerificationTime).ToString();
			}
			else
			{
				polygon.Properties[PMProperties.PolygonTimeVisible] = bool.FalseString;
			}

			polygon.Properties[PMProperties.PolygonVerificationTime] = verificationTime.ToString();
		}

		/// <summary>
		/// Decodes the area at start: the low six bits of byte 0 plus 3 give the node count (0x02
		/// gives 5 nodes), the high nibble of byte 1 gives the mask type, and its low nibble gives
		/// the TLV count.
		/// </summary>
		protected Polygon CreatePolygon(byte[] arr, byte id, ref int start)
		{
			int pos = start;
			
			// Mask information
			byte noOfNodes = (byte)((arr[pos++] & 0x3F) + 3); // Number of nodes on the fence.
			byte maskType = (byte)((arr[pos] & 0xF0) >> 4);
			
			byte noOfTLV = (byte)((arr[pos++] & 0x0F));

			var vert = new List<VertexUShort>();
			
			// one area, contains the number of points
			for (int i = 0; i < noOfNodes; i++)
			{
				vert.Add(new VertexUShort(arr,ref pos));
			}
			Polygon polygon = new Polygon(id, vert, RectMode);

			byte verificationTime = 0;

			// Each TLV header has its length in the high nibble and its type in the low nibble;
			// the loop stops at the first verification-time TLV and reads its single value byte.
			for (int t = 0; t < noOfTLV; t++)
			{
				//Note: Only the verification time is valid at the moment
				byte len = (byte) ((arr[pos] & 0xF0)>> 4);
				byte type = (byte)(arr[pos++] & 0x0F);

				if (len == CVerificationTime && type == CVerificationTime)
				{
					verificationTime = arr[pos];
					break;
				}

				pos += type;
			}

			// Set before the handler is attached at the end, so building the polygon does not
			// trigger OnPropertyChanged; AdaptProperties is called directly with the parsed time.
			polygon.Properties["PolygonMode"] = maskType.ToString();
			AdaptProperties(polygon, (MaskType)maskType, verificationTime);

			polygon.PropertyChanged += OnPropertyChanged;

			return polygon;
		}

		#endregion 

		#region Load and save

		/// <summary>
		/// Keeps the callback, camera line, device and editor for the later replies. Removing the
		/// selection handler before adding it keeps repeated loads from attaching it twice. m_toDo
		/// is 2 to match the two reads whose replies arrive in Resp.
		/// </summary>
		public override void Load(IDevice device, ushort cameraLine, Callback loaded, PolygonEditor editor)
		{
			if (device == null || editor == null)
				throw new ArgumentNullException();

			finished = loaded;
			camera = cameraLine;
			m_device = device;
			m_editor = editor;
			m_editor.polygonSelectionChanged -= m_editor_polygonSelectionChanged;
			m_editor.polygonSelectionChanged += m_editor_polygonSelectionChanged;

			m_toDo = 2;
			device.ReadDeviceValue(RcppC.RA.VCAImgFireParameter, 0, GetValueOptions());
			device.ReadDeviceValue(RcppC.RA.VCAImgFireDetectionMask, 0, GetValueOptions());
		}


		/// <summary>
		/// Set by the mask reply, or to an area-less mask when that read fails; SetSuggestedMask
		/// and ResetConfig do nothing while it is still null.
		/// </summary>
		private VcaFireDetectionMask m_suggested_mask;

		/// <summary>
		/// Puts the suggested mask into the configuration and rebuilds the polygons from it.
		/// </summary>
		private void SetSuggestedMask()
		{
			if (m_suggested_mask != null)
			{
				m_opts.InsertTag(m_suggested_mask);
				UpdateMasks();
			}
		}

		/// <summary>
		/// Replaces the mask with one whose count byte is 0 and rebuilds the editor, which leaves
		/// no polygons; it acts only once the mask read has answered.
		/// </summary>
		private void ResetConfig()
		{
			if (m_suggested_mask != null)
			{
				VcaFireDetectionMask mask = new VcaFireDetectionMask(new byte[] { 0});

				m_opts.InsertTag(mask);
				UpdateMasks();
			}
		}


		/// <summary>
		/// Selecting a sensitivity area turns it into a smoke-and-flame mask; writing "PolygonMode"
		/// fires OnPropertyChanged, which reapplies the color and time fields.
		/// </summary>
		private void m_editor_polygonSelectionChanged()
		{
			if (m_editor.SelectedPolygon == null)
			{

				return;
			}
			byte maskType = GetBytePropAsByte(m_editor.SelectedPolygon, "PolygonMode");

			if (maskType != (byte)MaskType.SensitivityMask) 
				return;

			// If there is a selection, but the area is a sensitivity area, then
			// change it to Smoke and Flame mask
			m_editor.SelectedPolygon.Properties["PolygonMode"] = ((byte)MaskType.SmokeAndFlameMask).ToString();
		}

		/// <summary>
		/// New polygons default to SmokeAndFlameMask and replace any polygon already stored under
		/// the same id.
		/// </summary>
		public override void Add(byte id, List<VertexUShort> veritices, PolygonEditor editor)
		{
			Polygon newPolygon = new Polygon(id, veritices, RectMode);
			byte maskType =(byte) MaskType.SmokeAndFlameMask;

			newPolygon.Properties["PolygonMode"] = maskType.ToString();
			AdaptProperties(newPolygon, (MaskType)maskType);
			newPolygon.PropertyChanged += OnPropertyChanged;
			editor[id] = newPolygon;
		}

		/// <summary>
		/// Reads the tag from m_opts; the setter inserts it again so that changes reach the buffer
		/// Save writes.
		/// </summary>
		private VcaConfigFlameDetection FlameDetection
		{
			get { return (VcaConfigFlameDetection)m_opts?.GetTag((uint)VcaConfigTag.TagEnum.ImgFireFlameDetection); }
			set { m_opts.InsertTag(value); }
		}

		private VcaConfigSmokeDetection SmokeDetection
		{
			get { return (VcaConfigSmokeDetection)m_opts?.GetTag((uint)VcaConfigTag.TagEnum.ImgFireSmokeDetection); }
			set { m_opts.InsertTag(value); }
		}

		private VcaParameterRange ParameterRange
		{
			get { return (VcaParameterRange)m_opts?.GetTag((uint)VcaConfigTag.TagEnum.CameraParameterRange); }
		} 

		/// <summary>
		/// Detection flags come back as lowercase "true" or "false", and a missing tag gives an
		/// empty string; "ModeEnabled" reports whether a polygon is selected.
		/// </summary>
		public override object GetProperty(string name)
		{
			switch (name)
			{
				case PMProperties.FlameDetection:
					return FlameDetection?.DetectionEnabled.ToString().ToLower() ?? string.Empty;
				case PMProperties.FlameSensitivity:
					return FlameDetection?.Sensitivity.ToString() ?? string.Empty;
				case PMProperties.FlameVerificationTime:
					return FlameDetection?.VerificationTime.ToString() ?? string.Empty;
				case PMProperties.SmokeDetection:
					return SmokeDetection?.DetectionEnabled.ToString().ToLower() ?? string.Empty;
				case PMProperties.SmokeSensitivity:
					return SmokeDetection?.Sensitivity.ToString() ?? string.Empty;
				case PMProperties.SmokeVerificationTime:
					return SmokeDetection?.VerificationTime.ToString() ?? string.Empty;
				case PMProperties.PolygonModeEnabled:
					return (m_editor.SelectedPolygon!=null).ToString();
				default:
					return base.GetProperty(name);
			}
		}

		/// <summary>
		/// The value is parsed as both bool and byte up front, so text that does not parse sets
		/// false or 0; for example, sensitivity "abc" stores 0. Changes are dropped while the
		/// target tag is absent, and the per-polygon mode and time are ignored here.
		/// </summary>
		public override void SetProperty(string name, string value)
		{
			bool detect;
			bool.TryParse(value, out detect);
			
			byte val;
			byte.TryParse(value,out val);

			switch (name)
			{
				case PMProperties.FlameDetection:
					if (FlameDetection == null) break;
					VcaConfigFlameDetection f = FlameDetection;

					((VcaConfigFireDetection)f).DetectionEnabled = detect;
					FlameDetection = f;
					break;
				case PMProperties.FlameSensitivity:
					if (FlameDetection == null) break;
					VcaConfigFlameDetection fs = FlameDetection;

					((VcaConfigFireDetection)fs).Sensitivity = val;
					FlameDetection = fs;
					break;
				case PMProperties.FlameVerificationTime:
					if (FlameDetection == null) break;
					VcaConfigFlameDetection fvt = FlameDetection;

					((VcaConfigFireDetection)fvt).VerificationTime = val;
					FlameDetection = fvt;
					break;
				case PMProperties.SmokeDetection:
					if (SmokeDetection == null) break;
					VcaConfigSmokeDetection s = SmokeDetection;

					((VcaConfigFireDetection)s).DetectionEnabled= detect;
					SmokeDetection = s;
					break;
				case PMProperties.SmokeSensitivity:
					if (SmokeDetection == null) break;
					VcaConfigSmokeDetection ss = SmokeDetection;

					((VcaConfigFireDetection)ss).Sensitivity= val;
					SmokeDetection = ss;
					break;
				case PMProperties.SmokeVerificationTime:
					if (SmokeDetection == null) break;
					VcaConfigSmokeDetection svt = SmokeDetection;

					((VcaConfigFireDetection)svt).VerificationTime= val;
					SmokeDetection = svt;
					break;
				case PMProperties.AutoMask:
					SetSuggestedMask();
					break;
				case PMProperties.Reset:
					ResetConfig();
					break;
				case "PolygonMode":
				case PMProperties.PolygonVerificationTime:
					break; //Read Only parameter
				default:
					base.SetProperty(name, value);
					break;
			}
		}

		/// <summary>
		/// Builds one count byte followed by each non-empty polygon in Id order. For example, two
		/// 3-vertex mask polygons give 1 + 14 + 14 = 29 bytes.
		/// </summary>
		public override void Save(IDevice device, ushort cameraLine, Callback saved, PolygonEditor editor)
		{
			if (device == null || editor == null)
				throw new ArgumentNullException();

			finished = saved;
			camera = cameraLine;

			// --- Configuration handling ---
			// We need the first byte for the number of polygon areas
			uint bufferLen = 1;
			uint noOfPolygons = 0;

			List<Polygon> newPolyList = editor.Values.ToList();

			// --- Determination of the buffer size ---
			newPolyList.ForEach(item =>
			{
				// The first pass only sizes the buffer; polygons without vertices are neither
				// counted nor written.
				uint polygonSize = GetPolygonBufferSize(item);
				if (polygonSize > 0)
				{
					noOfPolygons++;
					bufferLen += polygonSize;
				}
			});

			byte[] buffer = new byte[bufferLen];
			int dest = 0;

			// field: number of masks
			buffer[dest++] = (byte)noOfPolygons; // byte

			// We need to ensure that the polygons are forwarded to the tag IMG_FIRE_DETECTION_MASK in ascending order
			// because the camera relies on it
			newPolyList.OrderBy(p => p.Id).ToList().ForEach(item =>
			{
				ushort polygonSize = GetPolygonBufferSize(item);

				if (polygonSize > 0)
				{
					// Copies only the size from GetPolygonBufferSize out of the ToByteArray
					// result.
					Buffer.BlockCopy(ToByteArray(item), 0, buffer, dest, polygonSize);
					dest += polygonSize;
				}
			});

			VcaFireDetectionMask mask = new VcaFireDetectionMask(buffer);

			m_opts.InsertTag(mask);

			//Skip the first 4 bytes, which is the target address compatibility layer, because
			// the API will add it
			byte[] bytes = m_opts.Buffer.Skip(4).ToArray();

			// A single write is pending; its acknowledgement increments m_finished in Resp.
			m_toDo = 1;
			device.WriteDeviceValue(RcppC.RA.VCAImgFireParameterWrite, cameraLine, bytes, GetValueOptions());
		}
		#endregion
	}
}
