/*
 * Holds the ADAPT helper types and routines. Small holder classes carry the client, farm and field
 * identifiers alongside the operations, guidance groups and flag layers found in an ADAPT data
 * model, each with a display label. NomeAmigavel swaps known ADAPT type names for translated
 * labels. ProcessImplementSections and GetMetersBySection walk an OperationData's device-element
 * uses to collect its sections, an implement width in metres and each section's working data. The
 * two ToFeatureset overloads turn shape lists or logged spatial points into a Featureset
 * reprojected from EPSG 4326, tagging each feature with attributes built by AddDefaultAtts.
 */
using AgGateway.ADAPT.ApplicationDataModel.ADM;
using AgGateway.ADAPT.ApplicationDataModel.Common;
using AgGateway.ADAPT.ApplicationDataModel.Equipment;
using AgGateway.ADAPT.ApplicationDataModel.FieldBoundaries;
using AgGateway.ADAPT.ApplicationDataModel.Guidance;
using AgGateway.ADAPT.ApplicationDataModel.LoggedData;
using AgGateway.ADAPT.ApplicationDataModel.ReferenceLayers;
using AgGateway.ADAPT.ApplicationDataModel.Representations;
using AgGateway.ADAPT.Representation.UnitSystem.ExtensionMethods;
using AGK_Translation_Loader;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Teltano.FieldData;
using Teltano.GeoAPI;
using Teltano.Utils;
using Attribute = Teltano.GeoAPI.Attribute;
using Point = Teltano.GeoAPI.Point;

namespace AGInterfaces.Models
{
    internal partial class ADAPT
    {
        /// <summary>
        /// Plugin folder path, combined once from Utils.basePath when the class is first
        /// initialized.
        /// </summary>
        internal static string _pathAdaptPlugins = Path.Combine(Utils.basePath, "DLLs\\Plugins");
		internal static int _percent = 100;
        internal static double _fator = 0;
        internal static bool ckbAtts = true;

		/// <summary>
		/// Pairs an original column name with its treated form; EncontraColuna searches _LColunas
		/// for entries of this type by Original.
		/// </summary>
		private struct Colunas
		{
			public string Original { get; set; }
			public string Tratada { get; set; }
		}

		/// <summary>
		/// Shape input for the first ToFeatureset overload. PONTOS is read as one point, a line or
		/// an outer ring depending on the requested geometry type, and PRODUTO selects how the
		/// AGKID is built. NOME is set only by the three-argument constructor and otherwise stays
		/// null, in which case AddDefaultAtts adds no NAME attribute.
		/// </summary>
		private class LINHAS
		{
			public List<AgGateway.ADAPT.ApplicationDataModel.Shapes.Point> PONTOS;
			public string PRODUTO;
			public string NOME;
			public LINHAS(List<AgGateway.ADAPT.ApplicationDataModel.Shapes.Point> pts, string prod)
			{
				this.PONTOS = pts;
				this.PRODUTO = prod;
			}
			public LINHAS(List<AgGateway.ADAPT.ApplicationDataModel.Shapes.Point> pts, string prod, string nome)
			{
				this.PONTOS = pts;
				this.PRODUTO = prod;
				this.NOME = nome;
			}
		}

		/// <summary>
		/// Groups one client, farm and field with the model and the operations, boundary, guidance
		/// groups and flag layers found for it. Only the six identifier and name fields are set by
		/// the constructor, so the rest stay null until assigned.
		/// </summary>
		internal class IDS
		{
			public ApplicationDataModel dataModel;
			public int CLIENTE_ID;
			public string CLIENTE_NOME;
			public int FAZENDA_ID;
			public string FAZENDA_NOME;
			public int TALHAO_ID;
			public string TALHAO_NOME;
			public List<OperacaoCampo> OPERACOES;
			public FieldBoundary LIMITES;
			public List<Trajetorias> GUIDANCES;
			public List<Flags> FLAGS;

			public IDS(string client_name, int client_id, string farm_name, int farm_id, string field_name, int field_id)
			{
				this.CLIENTE_NOME = client_name;
				this.CLIENTE_ID = client_id;
				this.FAZENDA_NOME = farm_name;
				this.FAZENDA_ID = farm_id;
				this.TALHAO_NOME = field_name;
				this.TALHAO_ID = field_id;
			}
		}

		internal class OperacaoCampo
		{
			public string OPERACAO;
			public string NOME_OPERACAO;
			public string PRODUTO;
			public List<int?> PRODUTO_ID;
			public string NOME_TELA;
            public List<LoggedData> LOGS;
            public List<OperationData> LOPDATAS;
            public DateTime DATA;
			public int PONTOS;

            public OperacaoCampo(string op_tipo, string op_name, string product, List<int?> product_id, DateTime data, List<LoggedData> logs, List<OperationData> opdatas, int pontos)
            {
				this.OPERACAO = op_tipo;
				this.NOME_OPERACAO = op_name;
				this.PRODUTO = product;
				this.PRODUTO_ID = product_id;
				// A placeholder or empty operation name is replaced by the operation type, and the
				// label shows the product instead. Example: type Harvesting, name TaskName and
				// product Corn give "(Harvesting) Corn (date)", with NOME_OPERACAO set to
				// Harvesting.
				if (op_name == "TaskName" || op_name == "")
				{
					// The label shows the date converted to local time and formatted with
					// Program._dateFormatInfo, while DATA keeps the value as passed in.
					this.NOME_TELA = "(" + op_tipo + ") " + product + " ("+ data.ToLocalTime().ToString(Program._dateFormatInfo) + ")";
					this.NOME_OPERACAO = op_tipo;
                }
				else if(!string.IsNullOrEmpty(product))
                {
					this.NOME_TELA = "(" + op_tipo + ") " + op_name + " - " + product + " (" + data.ToLocalTime().ToString(Program._dateFormatInfo) + ")";
				}
                else
                {
					this.NOME_TELA = "(" + op_tipo + ") " + op_name + " (" + data.ToLocalTime().ToString(Program._dateFormatInfo) + ")";
				}
				this.DATA = data;
                this.LOGS = logs;
                this.LOPDATAS = opdatas;
				this.PONTOS = pontos;
            }
        }

        internal class Trajetorias
        {
            public string TIPO;
            public string NOME;
            public string NOME_TELA;
			public List<int> GuidancePatternIds;
			public GuidanceGroup GRUPO;

			/// <summary>
			/// NOME_TELA is "(type) name". GuidancePatternIds starts as a list holding the single
			/// id given, so more pattern ids can be added to the same entry.
			/// </summary>
			public Trajetorias(string type ,string name, int GuidancePatternId,GuidanceGroup group)
            {
                TIPO = type;
                NOME = name;
				NOME_TELA = "(" + type+")"+" "+name;
				GuidancePatternIds = new List<int> { GuidancePatternId };
				GRUPO = group;
			}
        }

        internal class Flags
        {
            public string NOME;
            public string NOME_TELA;
            public List<ShapeReferenceLayer> FLAGS;

            public Flags(string name, List<ShapeReferenceLayer> flags)
            {
				// Falls back to the literal FLAGS when the translation lookup returns an empty
				// string, so the label never starts with empty parentheses.
				string flg = I18n.TXT("@Adapt_obj_Flags");
				if (flg == "")
				{
					flg = "FLAGS";
				}
                NOME = name;
                NOME_TELA = "(" + flg + ") " + NomeAmigavel(name);
                FLAGS = flags;
            }
        }

		/// <summary>
		/// Maps known ADAPT names for guidance shapes, flag categories and operation types to
		/// translated labels through I18n.TXT. A name not listed is returned unchanged.
		/// CropProtection uses the Fertilizing key and ForageHarvesting uses the Harvesting key.
		/// Unlike Flags, this has no fallback when a translation comes back empty.
		/// </summary>
		internal static string NomeAmigavel(string original)
        {
			string nome_amigavel = original;
			if(original == "Boundary")
            {
				nome_amigavel = I18n.TXT("@Adapt_obj_Boundary");
            }
			else if(original=="AdaptiveCurve")
            {
				nome_amigavel = I18n.TXT("@Adapt_obj_AdaptiveCurve");
			}
            else if (original == "AbCurve")
            {
                nome_amigavel = I18n.TXT("@Adapt_obj_AbCurve");
            }
            else if (original == "AbLine")
            {
                nome_amigavel = I18n.TXT("@Adapt_obj_AbLine");
            }
            else if (original == "CenterPivot")
            {
                nome_amigavel = I18n.TXT("@Adapt_obj_Pivot");
            }
            else if (original == "Weeds")
            {
                nome_amigavel = I18n.TXT("@Adapt_obj_Weeds");
            }
            else if (original == "Rocks")
            {
                nome_amigavel = I18n.TXT("@Adapt_obj_Rocks");
            }
            else if (original == "Baling")
            {
                nome_amigavel = I18n.TXT("@Adapt_obj_Baling");
            }
            else if(original == "CropProtection")
            {
				nome_amigavel = I18n.TXT("@Adapt_obj_Fertilizing");
			}
            else if (original == "Fertilizing")
            {
                nome_amigavel = I18n.TXT("@Adapt_obj_Fertilizing");
            }
            else if(original == "ForageHarvesting")
            {
				nome_amigavel = I18n.TXT("@Adapt_obj_Harvesting");
			}
            else if (original == "Harvesting")
            {
                nome_amigavel = I18n.TXT("@Adapt_obj_Harvesting");
            }
            else if (original == "Irrigation")
            {
                nome_amigavel = I18n.TXT("@Adapt_obj_Irrigation");
            }
            else if (original == "Mowing")
            {
                nome_amigavel = I18n.TXT("@Adapt_obj_Mowing");
            }
            else if (original == "SowingAndPlanting")
            {
                nome_amigavel = I18n.TXT("@Adapt_obj_Planting");
            }
            else if (original == "Swathing")
            {
                nome_amigavel = I18n.TXT("@Adapt_obj_Swathing");
            }
            else if (original == "Tillage")
            {
                nome_amigavel = I18n.TXT("@Adapt_obj_Tillage");
            }
            else if (original == "Transport")
            {
                nome_amigavel = I18n.TXT("@Adapt_obj_Transport");
            }
            else if(original == "DataCollection")
            {
				nome_amigavel = I18n.TXT("@Adapt_obj_DataCollection");

			}
            else if (original == "Unknown")
            {
                nome_amigavel = I18n.TXT("@Adapt_obj_Unknown");

            }
            else if (original == "Wrapping")
            {
                nome_amigavel = I18n.TXT("@Adapt_obj_Wrapping");

            }

            return nome_amigavel;
        }

		/// <summary>
		/// Collects every DeviceElementUse from depth 0 up to MaxDepth inclusive. It also sets
		/// impWidth from the first use whose configuration carries a width: PhysicalWidth for
		/// implement configurations, SectionWidth for section configurations. That width, converted
		/// to metres, is multiplied by the number of uses at the same depth. Example: no width at
		/// depth 0 and four 3 m sections at depth 1 give 12 m. If no width is found, impWidth stays
		/// 0.
		/// </summary>
		private List<DeviceElementUse> ProcessImplementSections(OperationData operationData, Catalog catalog, out double impWidth)
		{
			bool larguraEncontrada = false;
			impWidth = 0;
			// Metre unit used as the conversion target for the width value.
			UnitOfMeasure metros = new UnitOfMeasure()
			{
				Code = "m",
				Dimension = UnitOfMeasureDimensionEnum.Length,
				IsReferenceForDimension = false,
				Offset = 0,
				Scale = 0
			};
			List<DeviceElementUse> sections = new List<DeviceElementUse>();
			int maxDepth = operationData.MaxDepth;
			for (int depth = 0; depth <= maxDepth; depth++)
			{
				IEnumerable<DeviceElementUse> usos = operationData.GetDeviceElementUses(depth);
				// Counted before the loop so a width found at this depth can be scaled by how many
				// uses share the depth.
				int quantidade = usos.Count();
				sections.AddRange(usos);
				foreach (DeviceElementUse section in usos)
				{
					NumericRepresentationValue largura = new NumericRepresentationValue();
					// Single throws if no configuration, or more than one, matches the use's
					// DeviceConfigurationId.
					DeviceElementConfiguration config = catalog.DeviceElementConfigurations.Single(c => c.Id.ReferenceId == section.DeviceConfigurationId);
					if (config is ImplementConfiguration implementConfig)
					{
						largura = implementConfig.PhysicalWidth;
					}
					else if (config is SectionConfiguration sectionConfig)
					{
						largura = sectionConfig.SectionWidth;
					}
					// The flag keeps the first width found. Later uses and depths still add their
					// sections but no longer change impWidth. The null-conditional guards a
					// configuration that has no width value.
					if (!larguraEncontrada && largura?.Value != null)
					{
						impWidth = largura.Value.ConvertToUnit(metros.ToInternalUom()) * quantidade;
						larguraEncontrada = true;
					}
				}
			}
			return sections;
		}

		private Dictionary<DeviceElementUse, List<WorkingData>> GetMetersBySection(List<DeviceElementUse> sections)
		{
			// Maps each section to a list of its working data; ToDictionary throws if the same
			// DeviceElementUse appears twice in the list.
			return sections.ToDictionary(section => section, section => section.GetWorkingDatas().ToList());
		}

		/// <summary>
		/// Splits a unit code on the character 1 into numerator and denominator, then rescales
		/// small numerator units to kg, L or m. Example: "g1ha-1" splits into "g" and "ha-", drops
		/// the last character to get "ha", divides the value by 1000 and returns "kg/ha". An
		/// unlisted numerator returns the value unchanged with the unit rewritten as N/D. A unit
		/// with no 1 in it returns both the value and the unit as given.
		/// </summary>
		private void ConverteUnidade(double valor, string unidade, out double valorCalculado, out string unidadeCalculada)
		{
			valorCalculado = valor;
			unidadeCalculada = unidade;
			string N = string.Empty;
			string D = string.Empty;

			string[] parts = unidadeCalculada.Split(new char[] { '1' });

			if (parts.Length >= 2)
			{
				N = parts[0];
				D = parts[1].Substring(0, parts[1].Length - 1);
				unidadeCalculada = N + "/" + D;
			}

			switch (N)
			{
				case "mg":
					valorCalculado = valor / 1000000;
					N = "kg";
					break;
				case "g":
					valorCalculado = valor / 1000;
					N = "kg";
					break;
				case "ml":
					valorCalculado = valor / 1000;
					N = "L";
					break;
				case "mm":
					valorCalculado = valor / 1000;
					N = "m";
					break;
				case "cm":
					valorCalculado = valor / 100;
					N = "m";
					break;
				default:
					return;
			}
			unidadeCalculada = N + "/" + D;
		}

		/// <summary>
		/// Returns the treated name of the first _LColunas entry whose Original matches exactly, or
		/// the input unchanged when none does.
		/// </summary>
		private string EncontraColuna(string nomeOri)
		{
			string col = nomeOri;
			int indice = _LColunas.FindIndex(x => x.Original == nomeOri);
			if (indice > -1)
			{
				col = _LColunas[indice].Tratada;
			}
			return col;
		}

		/// <summary>
		/// Writes a tab-separated listing of attribute name, treated column name and unit.
		/// </summary>
		private void ExportFullAttNames(List<MeterValue> atts)
		{
			using (StreamWriter sw = new StreamWriter(new FileStream(@"F:\ATTS.txt", FileMode.Create, FileAccess.Write), Encoding.Default))
			{
				sw.WriteLine("NOME_ORIGINAL\tNOME_CURTO\tUNIDADE");
				foreach (var item in atts)
				{
					// Names of 16 or more characters get one tab and shorter names two, so the
					// next column lines up at common tab stops.
					if (item.key.Length >= 16)
					{
						sw.WriteLine(item.key + "\t" + EncontraColuna(item.key) + "\t" + item.unit);
					}
					else
					{
						sw.WriteLine(item.key + "\t\t" + EncontraColuna(item.key) + "\t" + item.unit);
					}
				}
			}
		}

		/// <summary>
		/// Lists attribute names and units taken only from the first value's atts, and leaves out
		/// attributes that have no unit.
		/// </summary>
		private void ExportFullAttNames(SpatialValue[] lFINAL)
		{
			using (StreamWriter sw = new StreamWriter(new FileStream(@"F:\ATTS.txt", FileMode.Create, FileAccess.Write), Encoding.Default))
			{
				sw.WriteLine("NOME_ORIGINAL\tUNIDADE");
				foreach (var att in lFINAL[0].atts)
				{
					if (att.unit != null)
					{
						if (att.key.Length >= 16)
						{
							sw.WriteLine(att.key + "\t" + att.unit);
						}
						else
						{
							sw.WriteLine(att.key + "\t\t" + att.unit);
						}
					}
				}
			}
		}

		/// <summary>
		/// Builds one feature per LINHAS entry, reprojecting its points from EPSG 4326 to EPSG_OUT.
		/// Any geometry type other than the four handled returns an empty featureset with only the
		/// EPSG set.
		/// </summary>
		private Featureset ToFeatureset(List<LINHAS> LLinhas, string CLIENTE, string FAZENDA, string TALHAO, string OPERACAO, GeometryType TIPO,DateTime? DATA, int EPSG_OUT = 4326)
		{
			Featureset result = new Featureset(TIPO);
			result.EPSG = EPSG_OUT;
			switch (TIPO)
			{
				case GeometryType.Point:
					foreach (var item in LLinhas)
					{
						// Point features are keyed with group 00 and type FLG whatever their
						// PRODUTO, and only the first point of each entry is used.
						string AGKID = Database.CreateAGKID(CLIENTE, FAZENDA, TALHAO, "00", "FLG", item.NOME);
						AgGateway.ADAPT.ApplicationDataModel.Shapes.Point TCG = item.PONTOS[0];
						Point pnt = new Point();
						pnt.point = TCG.ToTcgPoint(4326, EPSG_OUT);
						pnt.Attributes = AddDefaultAtts(item.NOME, null, null, null,AGKID );
						result.AddFeature(pnt);
					}
					break;
				case GeometryType.Line:
					foreach (var item in LLinhas)
					{
						string AGKID = null;
						string GroNum = "00";
						List<Teltano.FieldData.Field> flds = new List<Teltano.FieldData.Field>();
						// Only ADA, LAB and CAB get an AGKID. Any other product leaves it null, so
						// AddDefaultAtts adds no AGKID attribute for that line.
						switch (item.PRODUTO)
						{
							case "ADA":
								// The group number comes from Item2 of the extension's result,
								// with a fresh empty field list passed in.
								GroNum = Teltano.FieldData.AdaptiveCurveExtension.ExtractAdaptiveGroupNumber(flds, CLIENTE, FAZENDA, TALHAO, item.NOME).Item2;
								AGKID = Database.CreateAGKID(CLIENTE, FAZENDA, TALHAO,GroNum, item.PRODUTO, item.NOME);
								break;
							case "LAB":
								AGKID = Database.CreateAGKID(CLIENTE, FAZENDA, TALHAO, GroNum, item.PRODUTO, item.NOME);
								break;
							case "CAB":
								AGKID = Database.CreateAGKID(CLIENTE, FAZENDA, TALHAO, GroNum, item.PRODUTO, item.NOME);
								break;
							default:
								break;
						}
						Line pnt = new Line();
						pnt.Points = item.PONTOS.ToTcgPoint(4326, EPSG_OUT);
						pnt.Attributes = AddDefaultAtts(item.NOME, null, null, null,AGKID);
						result.AddFeature(pnt);
					}
					break;
				case GeometryType.Polygon:
					foreach (var item in LLinhas)
					{
						string AGKID = string.Empty;
						switch (item.PRODUTO)
						{
							// BIN-P and BIN-NP both map to type BIN with a P or NP suffix, and FLG
							// polygons are filed as BIN with NP. Any other product is used
							// directly as the type.
							case "BIN-P":
								AGKID = Database.CreateAGKID(CLIENTE, FAZENDA, TALHAO, "00", "BIN", item.NOME, "P");
								break;
							case "BIN-NP":
							case "FLG":
								AGKID = Database.CreateAGKID(CLIENTE, FAZENDA, TALHAO, "00", "BIN", item.NOME, "NP");
								break;
							default:
								AGKID = Database.CreateAGKID(CLIENTE, FAZENDA, TALHAO, "00", item.PRODUTO, item.NOME);
								break;
						}
						Polygon pnt = new Polygon();
						pnt.OuterRing = item.PONTOS.ToTcgPoint(4326, EPSG_OUT);
						pnt.Attributes = AddDefaultAtts(item.NOME, null, null, null,AGKID);
						result.AddFeature(pnt);
					}
					break;
				case GeometryType.MultiPolygon:
					foreach (var item in LLinhas)
					{
						string AGKID = string.Empty;
						switch (item.PRODUTO)
						{
							case "BIN-P":
								AGKID = Database.CreateAGKID(CLIENTE, FAZENDA, TALHAO, "00", "BIN", item.NOME, "P");
								break;
							case "BIN-NP":
							case "FLG":
								AGKID = Database.CreateAGKID(CLIENTE, FAZENDA, TALHAO, "00", "BIN", item.NOME, "NP");
								break;
							default:
								AGKID = Database.CreateAGKID(CLIENTE, FAZENDA, TALHAO, "00", item.PRODUTO, item.NOME);
								break;
						}

						// Each entry becomes a multipolygon holding a single polygon, and the
						// attributes go on the multipolygon rather than the inner polygon.
						Polygon pnt = new Polygon();
						pnt.OuterRing = item.PONTOS.ToTcgPoint(4326, EPSG_OUT);
						var pnt2 = new MultiPolygon();
						pnt2.Polygons.Add(pnt);
						pnt2.Attributes = AddDefaultAtts(item.NOME, null, null, null,AGKID);
						result.AddFeature(pnt2);
					}
					break;
				default:
					break;
			}
			return result;
		}

		/// <summary>
		/// Turns logged points into point features. Missing fields are first filled across all
		/// points, and the unique attribute names are collected and converted into column names.
		/// Each point's attributes are then written by position against that converted list.
		/// </summary>
		private Featureset ToFeatureset(List<SpatialValue> LPontos, string CLIENTE, string FAZENDA, string TALHAO, string OPERACAO, int EPSG_OUT = 4326)
		{
			Featureset result = new Featureset(GeometryType.Point);
			result.EPSG = EPSG_OUT;

			Database.AddMissingFields(LPontos);

			List<string> Atributos = Database.SearchUnique(LPontos.ToList());
			List<string> ATTS_FINAL = new List<string>();

			// ATTS_FINAL is indexed by the attribute position a1. This relies on every point's
			// atts following the order of the unique list once AddMissingFields has run.
			Database.TreatColumnsNoCharLimit(Atributos.ToArray(), out ATTS_FINAL);
			List<List<string>> LATTs = new List<List<string>>();
			for (int p = 0; p < LPontos.Count; p++)
			{
				SpatialValue ptFinal = LPontos[p];

				Teltano.GeoAPI.Point pnt = new Teltano.GeoAPI.Point();
				Teltano.FieldData.Point TCG = new Teltano.FieldData.Point(ptFinal.longitude, ptFinal.latitude, ptFinal.elevation);
				pnt.point = Teltano.GeoAPI.CS_Convertion.Reproject(TCG, 4326, EPSG_OUT);

				string nome = "";
				var des = ptFinal.atts.Find(x => x.key == "NAME");
				if (des != null)
				{
					nome = des.value;
				}
				pnt.Attributes = AddDefaultAtts(nome, OPERACAO,ptFinal.productId, ptFinal.timeStamp);
				// A null operation marks the points as flags, which get an AGKID built from the
				// name with group 00 and type FLG.
				if (OPERACAO == null)
				{
					string AGKID = Database.CreateAGKID(CLIENTE, FAZENDA, TALHAO, "00", "FLG", nome);
					pnt.Attributes.Add(new Attribute("AGKID", AGKID));
				}
				for (int a1 = 0; a1 < ptFinal.atts.Count; a1++)
				{
					var item2 = ptFinal.atts[a1];
					if (item2.key == "NAME")//Skip name
						continue;
					string column_name = item2.key;
					Object valor = item2.value;
					string unit = item2.unit;
					// The recording status keeps its string value under WorkStatus and skips the
					// treated-name lookup.
					if (item2.key == "dtRecordingStatus")
					{
						column_name = "WorkStatus";
					}
					else
					{
						bool isAppRate = false;
						// Keys starting with vr are flagged through isAppRate only on the first
						// point. LATTs therefore gets one column/unit pair per such attribute, not
						// one per point.
						if(p == 0)
                        {
							if (item2.key.StartsWith("vr"))
							{
								isAppRate = true;
							}
						}

						column_name = ATTS_FINAL[a1];
						// Values parse with any number style in the invariant culture, so "1.5" is
						// stored as the double 1.5. Keys starting with dt stay strings even when
						// numeric.
						if (!item2.key.StartsWith("dt") && double.TryParse(item2.value, NumberStyles.Any, _invariantCulture, out var doubleValue))
						{
							valor = doubleValue;
						}
						if(isAppRate)
                        {
							List<string> ll = new List<string>();
							ll.Add(column_name);
							ll.Add(item2.unit);
							LATTs.Add(ll);
                        }
					}
					pnt.Attributes.Add(new Attribute(column_name, valor));
				}

				result.AddFeature(pnt);
			}
			// Replaces IMPORT._LATTs on every call with the pairs gathered by this call.
			IMPORT._LATTs = LATTs;
			return result;
		}

		/// <summary>
		/// CLIENT, FARM and FIELD always come first and are read from the instance's CLIENTE,
		/// FAZENDA and TALHAO members, not from any ToFeatureset parameters of the same names.
		/// NAME, AGKID, OPERATION, PRODUCT and DATE follow only when given, and an empty PRODUCT is
		/// left out as well.
		/// </summary>
		private List<Attribute> AddDefaultAtts(string NOME = null, string OPERACAO = null, string PRODUTO = null, DateTime? DATA = null,string AGKID = null)
		{
			List<Attribute> LOBJ = new List<Attribute>()
			{
				new Attribute("CLIENT", CLIENTE),
				new Attribute("FARM", FAZENDA),
				new Attribute("FIELD", TALHAO)
			};
			if (NOME != null)
			{
				LOBJ.Add(new Attribute("NAME", NOME));
			}
            if (AGKID != null)
            {
				LOBJ.Add(new Attribute("AGKID", AGKID));
			}
			if (OPERACAO != null)
			{
				LOBJ.Add(new Attribute("OPERATION", OPERACAO));
			}
            if (!string.IsNullOrEmpty(PRODUTO))
            {
				LOBJ.Add(new Attribute("PRODUCT", PRODUTO));
			}
			if (DATA != null)
			{
				// The date is stored converted to local time, matching the labels built in
				// OperacaoCampo.
				LOBJ.Add(new Attribute("DATE", ((DateTime)DATA).ToLocalTime()));
			}
			return LOBJ;
		}
	}
}
