/*
 * Reads Trimble farm data from a folder into a shared Summary and turns its boundaries, guidance
 * lines, landmarks and logged task coverage into Teltano.GeoAPI featuresets, each stamped with
 * client, farm and field attributes and an identifier from Database.CreateAGKID. A caller builds
 * the class with a folder, calls InstanciaCartao to fill summaryR, may call
 * CreateMissingCFFInLoggedData, and then passes each object to ExtraiDados, which picks an
 * extractor by runtime type. Every extractor runs IMPORT.CS_CHECK on a first coordinate and writes
 * the returned code back into EPSG_OUT, so the coordinate system chosen for one object carries
 * over to later calls. The static members (_percent, _fator, ckbAtts and the static helpers) are
 * shared by every instance and also serve shapefile features through AddCFTAtts.
 */
using AGInterfaces;
using AGK_Translation_Loader;
using Projections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Teltano.FieldData;
using Teltano.GeoAPI;
using Teltano.IO;
using Teltano.Utils;
using Trimble.Ag.FarmModel.TMX;
using static Teltano.Licensing.LicenseProvider;

using AgGateway.ADAPT.PluginManager;
using AgGateway.ADAPT.ApplicationDataModel;
using Trimble.Ag.FarmModel.Spatial;
using Trimble.Ag.FarmModel.Guidance;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Xml.Serialization;
using Trimble.Ag.FarmModel.Extensions;
using Trimble.Ag.FarmModel;
using ABLine = Trimble.Ag.FarmModel.Guidance.ABLine;
using Headland = Trimble.Ag.FarmModel.Headland;
using System;

namespace AGInterfaces.Models
{
  internal class TRIMBLE
  {
    internal TrimbleFormat _tipoGS = TrimbleFormat.AgGPS;

    private string _folder = string.Empty;
    /// <summary>
    /// Output EPSG code: stays 0 unless the constructor gets a positive code, and is overwritten by
    /// every successful CS_CHECK in the extractors.
    /// </summary>
    internal int EPSG_OUT;
    /// <summary>
    /// Static and shared by all instances; when it differs from 100, ExtraiTask thins task polygons
    /// using _fator.
    /// </summary>
    internal static int _percent = 100;
    /// <summary>
    /// Static thinning step for ExtraiTask: with 3, running counters 1, 4, 7… are kept (remainder
    /// exactly 1) and the rest skipped; left at 0 the remainder is NaN, neither test is true and
    /// nothing is skipped.
    /// </summary>
    internal static double _fator = 0;
    /// <summary>
    /// Passed to TMXReader.ReadFiles by InstanciaCartao; CreateMissingCFFInLoggedData then reads
    /// and extends its Clients, Farms, Fields and Tasks.
    /// </summary>
    internal Summary summaryR = new Summary();
    /// <summary>
    /// Set by each ExtraiDados call that gets non-null content and read by the instance
    /// AddDefaultAtts and every CreateAGKID call, so they must be set before any extractor runs.
    /// </summary>
    private string CLIENTE;
    private string FAZENDA;
    private string TALHAO;
    private TMXReader reader = new TMXReader();
    /// <summary>
    /// Used to turn sensor values into text before unit conversion, so decimals use a dot whatever
    /// the machine culture.
    /// </summary>
    private readonly CultureInfo _invariantCulture = CultureInfo.InvariantCulture;
    /// <summary>
    /// Static switch: when false, task features carry an empty attribute list and no sensor
    /// name/unit pairs are collected.
    /// </summary>
    internal static bool ckbAtts = true;

    #region prepared_from_CNC
    public TRIMBLE(string folder, int EPSG_PROJ)
    {
      _folder = folder;
      // Zero or negative codes leave EPSG_OUT at 0, for CS_CHECK to settle later.
      if (EPSG_PROJ > 0)
        this.EPSG_OUT = EPSG_PROJ;
    }

    /// <summary>
    /// Returns false for an empty folder or when ReadFiles throws; ValidateFolder runs outside the
    /// try, so anything it throws reaches the caller.
    /// </summary>
    internal bool InstanciaCartao()
    {
      if (string.IsNullOrEmpty(_folder))
        return false;

      reader.ValidateFolder(_folder);
      try
      {
        reader.ReadFiles(summaryR);
      }
      catch (Exception)
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Attaches every task with no field to one shared "NoName" client, farm and field, creating
    /// each level only when no entry with its lowercase key exists, so repeated calls reuse the
    /// same records.
    /// </summary>
    internal void CreateMissingCFFInLoggedData()
    {
      // The query is lazy: it runs once for Any and again in the foreach at the end.
      var taskWithoutFields = summaryR.Tasks.Where(x => x.Field == null);

      if (!taskWithoutFields.Any())
        return;

      var nameNoName = "NoName";

      var fieldName = nameNoName;
      var farmName = nameNoName;
      var clientName = nameNoName;

      var clientKey = clientName.ToLowerInvariant();
      var clientInDb = summaryR.Clients.FirstOrDefault(x => x.Key == clientKey);
      if (clientInDb == null)
      {
        var client = new Trimble.Ag.FarmModel.Client(clientKey);
        client.Name = clientName;
        client.UpdatedUTC = DateTime.UtcNow;
        clientInDb = client;
        summaryR.Clients.Add(clientInDb);
      }

      // Keys concatenate the lowercase names of the parent levels, giving "nonamenoname" for the
      // farm and "nonamenonamenoname" for the field below.
      var farmKey = clientName.ToLowerInvariant() + farmName.ToLowerInvariant();
      var farmInDb = summaryR.Farms.FirstOrDefault(x => x.Key == farmKey);
      if (farmInDb == null)
      {
        var farm = new Trimble.Ag.FarmModel.Farm(farmKey);
        farm.Name = farmName;
        farm.Client = clientInDb;
        farm.UpdatedUTC = DateTime.UtcNow;
        farmInDb = farm;
        summaryR.Farms.Add(farmInDb);
      }

      var fieldKey = clientName.ToLowerInvariant() + farmName.ToLowerInvariant() + fieldName.ToLowerInvariant();
      var fieldInDb = summaryR.Fields.FirstOrDefault(x => x.Key == fieldKey);
      if (fieldInDb == null)
      {
        var field = new Trimble.Ag.FarmModel.Field(fieldKey);
        field.Name = fieldName;
        field.Farm = farmInDb;
        field.UpdatedUTC = DateTime.UtcNow;
        fieldInDb = field;
        summaryR.Fields.Add(fieldInDb);
      }

      foreach (var task in taskWithoutFields)
      {
        task.Field = fieldInDb;
      }
    }

    
    /// <summary>
    /// Entry point for one object: throws the licensing exception when not authorized, stores the
    /// client, farm and field names for the attribute helpers, then dispatches on the runtime type
    /// name. Returns whether a featureset was produced together with that set.
    /// </summary>
    internal (bool, Featureset) ExtraiDados(object fieldContent, string item, string CLIENTE, string FAZENDA, string TALHAO)
    {
      if (!Licensing.authorized)
        throw exception;

      Featureset fs = new Featureset(GeometryType.Unknown);
      bool foiCriado = false;

      // Null content returns an empty Unknown featureset and leaves the stored client, farm and
      // field names untouched.
      if (fieldContent == null)
        return (foiCriado, fs);

      this.CLIENTE = CLIENTE;
      this.FAZENDA = FAZENDA;
      this.TALHAO = TALHAO;

      Type t = fieldContent.GetType();
      if (t.Name == "MultiPolygon")
      {
        (foiCriado, fs) = ExtraiBoundaries(fieldContent);
        System.GC.Collect();
        return (foiCriado, fs);
      }
      else if (t.Name == "BOUNDARY")
      {
        (foiCriado, fs) = ExtraiBoundaries(fieldContent);
        System.GC.Collect();
        return (foiCriado, fs);
      }
      else if (t.FullName.Contains("Trimble.Ag.FarmModel.Guidance.Pattern"))
      {
        (foiCriado, fs) = ExtraiGuidances(fieldContent);
        System.GC.Collect();
        return (foiCriado, fs);
      }
      else if (t.Name == "Curve" | t.Name == "ABLine")
      {
        (foiCriado, fs) = ExtraiGuidance(fieldContent);
        System.GC.Collect();
        return (foiCriado, fs);
      }
      else if (t.FullName.Contains("Trimble.Ag.FarmModel.Landmark"))
      {
        (foiCriado, fs) = ExtraiLandmarks(fieldContent);
        System.GC.Collect();
        return (foiCriado, fs);
      }
      else if (t.Name == "Task" | t.Name == "TASK")
      {
        (foiCriado, fs) = ExtraiTask(fieldContent);
        System.GC.Collect();
        return (foiCriado, fs);
      }

      // Any other type yields false with an empty Unknown featureset.
      return (foiCriado, fs);
    }

    /// <summary>
    /// Accepts a BOUNDARY wrapper, which also brings a date, or a bare Trimble MultiPolygon, which
    /// has none, and merges all its polygons into one MultiPolygon feature with a single
    /// identifier.
    /// </summary>
    private (bool, Featureset) ExtraiBoundaries(object item)
    {
      Featureset fs = new Featureset(GeometryType.MultiPolygon);
      fs.EPSG = EPSG_OUT;

      bool foiCriado = false;
      DateTime? DATE = null;

      Trimble.Ag.FarmModel.Spatial.MultiPolygon polygons = null;
      if (item.GetType().Name == "BOUNDARY")
      {
        BOUNDARY bd = (BOUNDARY)item;
        polygons = bd.POLYGONS;
        DATE = bd.DATE;
      }
      else
        polygons = (Trimble.Ag.FarmModel.Spatial.MultiPolygon)item;

      if (polygons.Count > 0)
      {
        // CS_CHECK only runs when the first polygon has a ring holding a point; otherwise EPSG_OUT
        // keeps its previous value.
        if (polygons[0].Count > 0)
        {
          if (polygons[0]?[0].Count > 0)
          {
            (bool ok, this.EPSG_OUT) = IMPORT.CS_CHECK(polygons[0][0][0].Latitude, polygons[0][0][0].Longitude, this.EPSG_OUT);
            if (!ok)
              return (false, fs);
            fs.EPSG = EPSG_OUT;
          }
        }
        var poligonos = new List<Teltano.GeoAPI.Polygon>();
        var NOME = I18n.TXT("@Adapt_obj_BoundaryExt");

        foreach (var poly in polygons)
        {
          // Only the first ring of each polygon becomes the outer ring; any further rings are not
          // copied.
          Trimble.Ag.FarmModel.Spatial.Line line = poly[0];

          var poligono = new Teltano.GeoAPI.Polygon()
          {
            OuterRing = line.ToTcgPoint(4326, EPSG_OUT)
          };
          poligonos.Add(poligono);
        }
        var id = Database.CreateAGKID(CLIENTE, FAZENDA, TALHAO, "00", "BEX", NOME);

        var multiPoligono = new Teltano.GeoAPI.MultiPolygon()
        {
          Attributes = AddDefaultAtts(NOME, I18n.TXT("@Adapt_obj_Boundary"), null, DATE, id),
          Polygons = poligonos
        };

        fs.AddFeature(multiPoligono);
        foiCriado = true;
      }
      // An empty MultiPolygon returns false with an empty featureset.
      return (foiCriado, fs);
    }

    /// <summary>
    /// Turns a list of guidance patterns into line features: each ABLine becomes a two-point line
    /// from A to B and each Curve a line through all its points, while nulls and other pattern
    /// types are passed over.
    /// </summary>
    private (bool, Featureset) ExtraiGuidances(object guidances)
    {
      Featureset fs = new Featureset(GeometryType.Line);
      fs.EPSG = EPSG_OUT;

      bool foiCriado = false;

      List<Pattern> allguide = (List<Pattern>)guidances;
      string TIPO = string.Empty;

      if (allguide.Count > 0)
      {
        foreach (var guide in allguide)
        {
          if (guide == null)
            continue;

          if (guide.GetType().Name == "ABLine")
          {
            TIPO = I18n.TXT("@Trimble_obj_ABLine");
            var abline = (ABLine)guide;
            (bool ok, this.EPSG_OUT) = IMPORT.CS_CHECK(abline.A.Latitude, abline.A.Longitude, this.EPSG_OUT);
            // A failed check returns false immediately, though features already added remain in
            // the returned set.
            if (!ok)
              return (false, fs);
            fs.EPSG = EPSG_OUT;

            var points = new List<Trimble.Ag.FarmModel.Spatial.Point>() { abline.A, abline.B };
            var AGKID = Database.CreateAGKID(CLIENTE, FAZENDA, TALHAO, "00", "LAB", abline.Name);

            var line = new Teltano.GeoAPI.Line()
            {
              Points = points.ToTcgPoint(4326, EPSG_OUT),
              Attributes = this.AddDefaultAtts(abline.Name, TIPO, null, abline.UpdatedUTC, AGKID)
            };

            fs.AddFeature(line);
          }
          if (guide.GetType().Name == "Curve")
          {
            TIPO = I18n.TXT("@Trimble_obj_ABCurve");
            var curve = (Curve)guide;
            (bool ok, this.EPSG_OUT) = IMPORT.CS_CHECK(curve.Points[0].Latitude, curve.Points[0].Longitude, this.EPSG_OUT);
            if (!ok)
              return (false, fs);
            fs.EPSG = EPSG_OUT;

            var points = curve.Points;
            var AGKID = Database.CreateAGKID(CLIENTE, FAZENDA, TALHAO, "00", "CAB", curve.Name);

            var line = new Teltano.GeoAPI.Line()
            {
              Points = points.ToTcgPoint(4326, EPSG_OUT),
              Attributes = this.AddDefaultAtts(curve.Name, TIPO, null, curve.UpdatedUTC, AGKID)
            };

            fs.AddFeature(line);
          }
        }
        // Set once the list is non-empty, even when every entry was null or of another pattern
        // type.
        foiCriado = true;
      }
      return (foiCriado, fs);
    }

    /// <summary>
    /// Single-pattern version of ExtraiGuidances with the same ABLine and Curve handling.
    /// </summary>
    private (bool, Featureset) ExtraiGuidance(object item)
    {
      Featureset fs = new Featureset(GeometryType.Line);
      fs.EPSG = EPSG_OUT;

      bool foiCriado = false;

      Pattern guide = (Pattern)item;
      string TIPO = string.Empty;

      if (guide == null)
        return (foiCriado, fs);

      if (guide.GetType().Name == "ABLine")
      {
        var abline = (ABLine)guide;
        TIPO = I18n.TXT("@Trimble_obj_ABLine");
        (bool ok, this.EPSG_OUT) = IMPORT.CS_CHECK(abline.A.Latitude, abline.A.Longitude, this.EPSG_OUT);
        if (!ok)
          return (false, fs);
        fs.EPSG = EPSG_OUT;

        var points = new List<Trimble.Ag.FarmModel.Spatial.Point>() { abline.A, abline.B };
        var AGKID = Database.CreateAGKID(CLIENTE, FAZENDA, TALHAO, "00", "LAB", abline.Name);

        var line = new Teltano.GeoAPI.Line()
        {
          Points = points.ToTcgPoint(4326, EPSG_OUT),
          Attributes = this.AddDefaultAtts(abline.Name, TIPO, null, abline.UpdatedUTC, AGKID)
        };
        fs.AddFeature(line);
      }
      if (guide.GetType().Name == "Curve")
      {
        var curve = (Curve)guide;
        TIPO = I18n.TXT("@Trimble_obj_ABCurve");
        (bool ok, this.EPSG_OUT) = IMPORT.CS_CHECK(curve.Points[0].Latitude, curve.Points[0].Longitude, this.EPSG_OUT);
        if (!ok)
          return (false, fs);
        fs.EPSG = EPSG_OUT;

        var points = curve.Points;
        var AGKID = Database.CreateAGKID(CLIENTE, FAZENDA, TALHAO, "00", "CAB", curve.Name);

        var line = new Teltano.GeoAPI.Line()
        {
          Points = points.ToTcgPoint(4326, EPSG_OUT),
          Attributes = this.AddDefaultAtts(curve.Name, TIPO, null, curve.UpdatedUTC, AGKID)
        };

        fs.AddFeature(line);
      }

      // Reached for any non-null pattern, so true is returned even when it was neither an ABLine
      // nor a Curve and fs is empty.
      foiCriado = true;
      return (foiCriado, fs);
    }

    private (bool, Featureset) ExtraiHeadlands(object item)
    {
      Featureset fs = new Featureset(GeometryType.Line);
      fs.EPSG = EPSG_OUT;

      bool foiCriado = false;
      Headland hd = (Headland)item;
      string TIPO = string.Empty;

      if (hd == null)
        return (foiCriado, fs);

      (bool ok, this.EPSG_OUT) = IMPORT.CS_CHECK(hd.Points[0].Latitude, hd.Points[0].Longitude, this.EPSG_OUT);
      if (!ok)
        return (false, fs);
      fs.EPSG = EPSG_OUT;

      var points = hd.Points;
      TIPO = "(" + I18n.TXT("@HEADLANDS") + ") " + hd.Name;
      var AGKID = Database.CreateAGKID(CLIENTE, FAZENDA, TALHAO, "00", "HBE", hd.Name);
      var line = new Teltano.GeoAPI.Line()
      {
        Points = points.ToTcgPoint(4326, EPSG_OUT),
        Attributes = this.AddDefaultAtts(hd.Name, TIPO, null, hd.UpdatedUTC, AGKID)
      };

      fs.AddFeature(line);

      return (foiCriado, fs);
    }

    /// <summary>
    /// Converts a list of landmarks into point, line or polygon features, choosing the identifier
    /// code by landmark type and geometry. fs.GeometryType is reassigned for each landmark, so a
    /// mixed list ends up typed after the last geometry handled.
    /// </summary>
    private (bool, Featureset) ExtraiLandmarks(object item)
    {
      Featureset fs = new Featureset(GeometryType.Unknown);
      fs.EPSG = EPSG_OUT;

      bool foiCriado = false;

      List<Landmark> marcos = (List<Landmark>)item;
      string TIPO = string.Empty;
      foreach (var marco in marcos)
      {
        if (marco == null)
          continue;

        // Obstacle lines: lines get an adaptive group number and code "ADA", points become "FLG"
        // flags, polygons become "BIN" features marked "P".
        if (marco.Type == LandmarkType.ObstacleLine)
        {
          if (marco.Geometry.GetType().Name == "Line")
          {
            fs.GeometryType = GeometryType.Line;
            TIPO = I18n.TXT("@Trimble_obj_AdaptiveCurve");
            var line_adapt = (Trimble.Ag.FarmModel.Spatial.Line)marco.Geometry;
            (bool ok, this.EPSG_OUT) = IMPORT.CS_CHECK(line_adapt[0].Latitude, line_adapt[0].Longitude, this.EPSG_OUT);
            if (!ok)
              return (false, fs);
            fs.EPSG = EPSG_OUT;

            (_, var AGKID_ADAPT) = AdaptiveCurveExtension.ExtractAdaptiveGroupNumber(new List<Teltano.FieldData.Field>(), CLIENTE, FAZENDA, TALHAO, marco.Name);
            var AGKID_LINE = Database.CreateAGKID(CLIENTE, FAZENDA, TALHAO, AGKID_ADAPT, "ADA", marco.Name);

            var line = new Teltano.GeoAPI.Line()
            {
              Points = line_adapt.ToTcgPoint(4326, EPSG_OUT),
              Attributes = this.AddDefaultAtts(marco.Name, TIPO, null, marco.UpdatedUTC, AGKID_LINE)
            };

            fs.AddFeature(line);
          }
          else if (marco.Geometry.GetType().Name == "Point")
          {
            fs.GeometryType = GeometryType.Point;
            TIPO = I18n.TXT("@FLAGS").ToUpperInvariant();
            var point = (Trimble.Ag.FarmModel.Spatial.Point)marco.Geometry;
            (bool ok, this.EPSG_OUT) = IMPORT.CS_CHECK(point.Latitude, point.Longitude, this.EPSG_OUT);
            if (!ok)
              return (false, fs);
            fs.EPSG = EPSG_OUT;

            var points = point;
            string AGKID_FLAG_ = Database.CreateAGKID(CLIENTE, FAZENDA, TALHAO, "00", "FLG", marco.Name);

            var flag = new Teltano.GeoAPI.Point()
            {
              point = points.ToTcgPoint(4326, EPSG_OUT),
              Attributes = this.AddDefaultAtts(marco.Name, TIPO, null, marco.UpdatedUTC, AGKID_FLAG_)
            };

            fs.AddFeature(flag);
          }
          else if (marco.Geometry.GetType().Name == "Polygon")
          {
            fs.GeometryType = GeometryType.Polygon;
            var polg = (Trimble.Ag.FarmModel.Spatial.Polygon)marco.Geometry;

            if (polg[0].Count > 0)
            {
              (bool ok, this.EPSG_OUT) = IMPORT.CS_CHECK(polg[0][0].Latitude, polg[0][0].Longitude, this.EPSG_OUT);
              if (!ok)
                return (false, fs);
              fs.EPSG = EPSG_OUT;
            }

            // Each ring, inner ones included, becomes its own Polygon feature, and all of them
            // share the same identifier.
            foreach (var rings in polg)
            {
              var AGKID = Database.CreateAGKID(CLIENTE, FAZENDA, TALHAO, "00", "BIN", marco.Name, "P");

              var poligono = new Teltano.GeoAPI.Polygon()
              {
                OuterRing = rings.ToTcgPoint(4326, EPSG_OUT),
                Attributes = this.AddDefaultAtts(marco.Name, I18n.TXT("@OBSTACLES"), null, marco.UpdatedUTC, AGKID)
              };

              fs.AddFeature(poligono);
            }
          }
        }

        else if (marco.Type == LandmarkType.DoNotApply)
        {
          fs.GeometryType = GeometryType.Point;
          TIPO = I18n.TXT("@FLAGS").ToUpperInvariant();
          var point = (Trimble.Ag.FarmModel.Spatial.Point)marco.Geometry;
          (bool ok, this.EPSG_OUT) = IMPORT.CS_CHECK(point.Latitude, point.Longitude, this.EPSG_OUT);
          if (!ok)
            return (false, fs);
          fs.EPSG = EPSG_OUT;

          var points = point;
          string AGKID_FLAG_ = Database.CreateAGKID(CLIENTE, FAZENDA, TALHAO, "00", "FLG", marco.Name);

          var flag = new Teltano.GeoAPI.Point()
          {
            point = points.ToTcgPoint(4326, EPSG_OUT),
            Attributes = this.AddDefaultAtts(marco.Name, TIPO, null, marco.UpdatedUTC, AGKID_FLAG_)
          };

          fs.AddFeature(flag);
        }
        else
        {
          // Any other landmark type uses the obstacle label; the three independent ifs below are
          // mutually exclusive because a geometry has only one type name.
          TIPO = I18n.TXT("@Trimble_obj_Obstacles");
          if (marco.Geometry.GetType().Name == "Line")
          {
            fs.GeometryType = GeometryType.Line;
            var line_adapt = (Trimble.Ag.FarmModel.Spatial.Line)marco.Geometry;
            (bool ok, this.EPSG_OUT) = IMPORT.CS_CHECK(line_adapt[0].Latitude, line_adapt[0].Longitude, this.EPSG_OUT);
            if (!ok)
              return (false, fs);
            fs.EPSG = EPSG_OUT;

            (_, var AGKID_ADAPT) = AdaptiveCurveExtension.ExtractAdaptiveGroupNumber(new List<Teltano.FieldData.Field>(), CLIENTE, FAZENDA, TALHAO, marco.Name);
            var AGKID_LINE = Database.CreateAGKID(CLIENTE, FAZENDA, TALHAO, AGKID_ADAPT, "ADA", marco.Name);

            var line = new Teltano.GeoAPI.Line()
            {
              Points = line_adapt.ToTcgPoint(4326, EPSG_OUT),
              Attributes = this.AddDefaultAtts(marco.Name, TIPO, null, marco.UpdatedUTC, AGKID_LINE)
            };

            fs.AddFeature(line);
          }

          if (marco.Geometry.GetType().Name == "Polygon")
          {
            fs.GeometryType = GeometryType.Polygon;
            var polg = (Trimble.Ag.FarmModel.Spatial.Polygon)marco.Geometry;

            if (polg[0].Count > 0)
            {
              (bool ok, this.EPSG_OUT) = IMPORT.CS_CHECK(polg[0][0].Latitude, polg[0][0].Longitude, this.EPSG_OUT);
              if (!ok)
                return (false, fs);
              fs.EPSG = EPSG_OUT;
            }

            foreach (var rings in polg)
            {
              // "NP" here versus "P" for obstacle-line polygons is the only difference between the
              // two identifiers; AddCFTAtts chooses between the same two values.
              var AGKID = Database.CreateAGKID(CLIENTE, FAZENDA, TALHAO, "00", "BIN", marco.Name, "NP");

              var poligono = new Teltano.GeoAPI.Polygon()
              {
                OuterRing = rings.ToTcgPoint(4326, EPSG_OUT),
                Attributes = this.AddDefaultAtts(marco.Name, I18n.TXT("@OBSTACLES"), null, marco.UpdatedUTC, AGKID)
              };

              fs.AddFeature(poligono);
            }
          }

          if (marco.Geometry.GetType().Name == "Point")
          {
            fs.GeometryType = GeometryType.Point;
            var point = (Trimble.Ag.FarmModel.Spatial.Point)marco.Geometry;
            (bool ok, this.EPSG_OUT) = IMPORT.CS_CHECK(point.Latitude, point.Longitude, this.EPSG_OUT);
            if (!ok)
              return (false, fs);
            fs.EPSG = EPSG_OUT;

            var points = point;
            string AGKID_FLAG_ = Database.CreateAGKID(CLIENTE, FAZENDA, TALHAO, "00", "FLG", marco.Name);

            var flag = new Teltano.GeoAPI.Point()
            {
              point = points.ToTcgPoint(4326, EPSG_OUT),
              Attributes = this.AddDefaultAtts(marco.Name, TIPO, null, marco.UpdatedUTC, AGKID_FLAG_)
            };

            fs.AddFeature(flag);
          }
        }
      }

      // Unlike the guidance extractors, success here requires at least one feature.
      if (fs.Features.Count > 0)
        foiCriado = true;

      return (foiCriado, fs);
    }

    /// <summary>
    /// Converts a logged task into MultiPolygon coverage, one feature per sample that keeps at
    /// least one ring, with sensor readings as attributes converted to metric units.
    /// </summary>
    private (bool, Featureset) ExtraiTask(object item)
    {
      Featureset fs = new Featureset(GeometryType.MultiPolygon);
      fs.EPSG = EPSG_OUT;

      bool foiCriado = false;
      // A bare Trimble Task is wrapped with an empty operation name and no product; anything that
      // is neither type fails the cast.
      TASK tasks = item as TASK ?? new TASK((Trimble.Ag.FarmModel.Task)item);

      Trimble.Ag.FarmModel.Task TASK = tasks.TAREFA;
      // Counts rings across every session, data set and sample of the task, so thinning runs over
      // the whole task rather than restarting per sample.
      int COUNTER = 0;
      // Only the first sample that gets attributes records its sensor name/unit pairs into
      // value_types.
      bool firstCulture = true;
      var value_types = new List<List<string>>();

      foreach (var session in TASK.Sessions)
      {
        foreach (var dataSet in session.DataSets)
        {
          foreach (var sample in dataSet.Samples)
          {
            List<Teltano.GeoAPI.Polygon> polygons = new List<Teltano.GeoAPI.Polygon>();
            // Each sample geometry is assumed to be a Polygon; every one of its rings is treated
            // as a separate coverage polygon.
            var polys = (Trimble.Ag.FarmModel.Spatial.Polygon)sample.Geometry;

            if (polys[0].Count > 0)
            {
              (bool ok, this.EPSG_OUT) = IMPORT.CS_CHECK(polys[0][0].Latitude, polys[0][0].Longitude, this.EPSG_OUT);
              // A failed check aborts the whole task and returns false, keeping whatever was added
              // so far.
              if (!ok)
                return (false, fs);
              fs.EPSG = EPSG_OUT;
            }

            foreach (var poly in polys)
            {
              COUNTER++;

              if (TRIMBLE._percent != 100)
              {
                // "|" evaluates both sides; with _fator 4 and COUNTER 6 the remainder is 2, so the
                // ring is skipped, while COUNTER 5 leaves 1 and is kept.
                if (COUNTER % TRIMBLE._fator == 0 | (COUNTER % TRIMBLE._fator) > 1)
                  continue;
              }

              var poligono = new Teltano.GeoAPI.Polygon()
              {
                OuterRing = poly.ToTcgPoint(4326, EPSG_OUT)
              };
              polygons.Add(poligono);
            }

            if (polygons.Count != 0)
            {
              var atts = new List<Teltano.GeoAPI.Attribute>();
              if (ckbAtts)
              {
                // No NAME attribute is added; OPERATION is still added as an empty string for
                // wrapped bare tasks, while a null product is left out.
                atts = this.AddDefaultAtts(null, tasks.OPERACAO_NOME, tasks.PRODUTO, sample.CreatedUTC, null);

                for (int i = 0; i < sample.SampleValues.Count; i++)
                {
                  var sample_value = sample.SampleValues[i];
                  var SENSOR_KEY = sample_value.SensorUseValue.SensorUse.Sensor.Key;
                  object VALUE = sample_value.SensorUseValue.Value;
                  var tmp_UNITY = sample_value.SensorUseValue.SensorUse.Sensor.Units.ToString();

                  // Unit names are normalized first, then mapped to a metric target; units not
                  // listed keep their own name and ConvertUnit is called with the same unit on
                  // both sides.
                  var UNITY = Teltano.Utils.TeltanoMath.UnitNameFromTrimble(tmp_UNITY);
                  var TMP_UNITY = UNITY;
                  // Order matters: "ac" and "lb/ac" are caught by earlier branches, so the later
                  // area and mass-per-area tests only match the units still left, and "m2" stays
                  // unchanged for the "area" sensor.
                  if (UNITY == "mm3/m2" || UNITY == "cm3/m2" || UNITY == "l/m2" || UNITY == "ml/ha")
                    TMP_UNITY = "l/ha";
                  else if (UNITY == "mm3" || UNITY == "cm3" || UNITY == "m3")
                    TMP_UNITY = "l";
                  else if (UNITY == "mg/m2" || UNITY == "g/m2" || UNITY == "g/ha" || UNITY == "mg/ha" || UNITY == "lb/ac" || UNITY == "lb/ha")
                    TMP_UNITY = "kg/ha";
                  else if (UNITY == "mg" || UNITY == "g" || UNITY == "lb")
                    TMP_UNITY = "kg";
                  else if (UNITY == "lb/hr")
                    TMP_UNITY = "kg/hr";
                  else if (UNITY == "mg/s" || UNITY == "mg/sec" || UNITY == "g/s" || UNITY == "g/sec" || UNITY == "lb/s" || UNITY == "lb/sec")
                    TMP_UNITY = "kg/s";
                  else if (UNITY == "ac/h" || UNITY == "ac/hr")
                    TMP_UNITY = "ha/hr";
                  else if (UNITY == "seeds/ac")
                    TMP_UNITY = "seeds/ha";
                  else if (UNITY == "ac")
                    TMP_UNITY = "ha";
                  else if (UNITY == "m/s" || UNITY == "m/sec" || UNITY == "meters per second" || UNITY == "mi/h" || UNITY == "mi/hr")
                    TMP_UNITY = "km/h";
                  else if ((UNITY == "m2" || UNITY == "ac") && SENSOR_KEY != "area")
                    TMP_UNITY = "ha";
                  else if (UNITY == "kg/m2" || UNITY == "lb/m2" || UNITY == "kg/ac" || UNITY == "lb/ac")
                    TMP_UNITY = "kg/ha";

                  // Example: a reading in "lb/ac" gets target "kg/ha", and ConvertUnit receives
                  // its invariant-culture text with both unit names; UNITY then records the target
                  // unit.
                  VALUE = Teltano.Utils.TeltanoMath.ConvertUnit(Convert.ToString(VALUE,_invariantCulture), UNITY, TMP_UNITY);
                  UNITY = TMP_UNITY;

                  // Position quality replaces the converted number with a quality name worked out
                  // from the raw value.
                  if (SENSOR_KEY == "pos_quality")
                    VALUE = GetGPS(sample_value.SensorUseValue.Value);

                  atts.Add(new Teltano.GeoAPI.Attribute(NomeAmigavel(SENSOR_KEY), VALUE));
                  // value_types keeps one friendly-name/unit pair per sensor of the first sample,
                  // position quality excluded.
                  if (firstCulture)
                  {
                    if (SENSOR_KEY != "pos_quality")
                    {
                      var cult_list = new List<string> { NomeAmigavel(SENSOR_KEY), UNITY };
                      value_types.Add(cult_list);
                    }
                  }
                }
                firstCulture = false;
              }

              var multipoly = new Teltano.GeoAPI.MultiPolygon()
              {
                Attributes = atts,
                Polygons = polygons
              };

              fs.AddFeature(multipoly);
            }
          }
        }
      }

      if (fs.Features.Count > 0)
      {
        // Sensor pairs are published to IMPORT only when features were produced; with ckbAtts off
        // this is an empty list.
        IMPORT._LATTs = value_types;
        foiCriado = true;
      }

      return (foiCriado, fs);
    }

    /// <summary>
    /// Rounds the value to the nearest integer (Convert.ToInt32 sends halves to the even
    /// neighbour), adds one and returns the GPSQuality name when that number is defined. Example:
    /// 3.0 becomes 4 and gives the name of GPSQuality value 4, while an undefined result returns
    /// the original number as current-culture text.
    /// </summary>
    private static string GetGPS(double numero)
    {
      string tmp = numero.ToString();
      var num = System.Convert.ToInt32(numero) + 1;
      if (System.Enum.IsDefined(typeof(Trimble.Ag.FarmModel.GPSQuality), num))
        tmp = ((Trimble.Ag.FarmModel.GPSQuality)num).ToString();

      return tmp;
    }

    /// <summary>
    /// Reads the ID and NAME attributes of a feature; unless both are present, two empty strings
    /// are returned.
    /// </summary>
    internal static (string TIPO, string CAMADA) GetTrimbleObjTypeAndNameAtts(Teltano.GeoAPI.Feature ft)
    {
      var id = ft.GetAttribute("ID");
      var name = ft.GetAttribute("NAME");

      if (id != null && name != null)
        return (id.Value.ToString(), name.Value.ToString());
      else
        return ("", "");
    }

    /// <summary>
    /// Adds client, farm, field and identifier attributes to the features of a shapefile, taking
    /// these names from the file path and the object code from the exact, case-sensitive file name;
    /// other file names leave the code empty. Features are changed in place and the same featureset
    /// is returned.
    /// </summary>
    internal static Featureset AddCFTAtts(Teltano.GeoAPI.Featureset fs, string shpPath)
    {
      var AGKID_OBJ = string.Empty;
      var FILENAME = Path.GetFileNameWithoutExtension(shpPath);
      var (CLIENTE, FAZENDA, TALHAO) = Teltano.IO.IO.GetTrimbleCFTAtts(shpPath);

      switch (FILENAME)
      {
        case "Boundary":
          AGKID_OBJ = "BEX";
          break;

        case "LineFeature":
          AGKID_OBJ = "ADA";
          break;

        case "Swaths":
          AGKID_OBJ = "CAB";
          break;

        case "AreaFeature":
          AGKID_OBJ = "BIN";
          break;
      }

      foreach (dynamic ft in fs.Features)
      {
        Teltano.GeoAPI.Feature feat = (Teltano.GeoAPI.Feature)ft;
        (var TIPO, var CAMADA) = GetTrimbleObjTypeAndNameAtts(feat);
        List<Teltano.FieldData.Field> CFF = new List<Teltano.FieldData.Field>();
        string sufixo = "00";

        string numAgkDaCamada = null;
        switch (AGKID_OBJ)
        {
          case "ADA":
            (_, sufixo) = AdaptiveCurveExtension.ExtractAdaptiveGroupNumber(CFF, CLIENTE, FAZENDA, TALHAO, CAMADA);
            break;
          case "BIN":
            // The feature's ID attribute picks the marker: "2513" or "2507" give "P", anything
            // else "NP", matching the two variants ExtraiLandmarks produces.
            numAgkDaCamada = TIPO == "2513" || TIPO == "2507" ? "P" : "NP";
            break;
          default:
            break;
        }
        var id = Database.CreateAGKID(CLIENTE, FAZENDA, TALHAO, sufixo, AGKID_OBJ, CAMADA, numAgkDaCamada);
        // The new attributes are appended, so existing ones, ID and NAME included, stay on the
        // feature.
        feat.Attributes.AddRange(AddDefaultAtts(CLIENTE, FAZENDA, TALHAO, id));
      }

      return fs;
    }

    /// <summary>
    /// Static variant for callers without an instance: takes client, farm and field explicitly and
    /// adds AGKID only when given.
    /// </summary>
    internal static List<Teltano.GeoAPI.Attribute> AddDefaultAtts(string CLIENTE, string FAZENDA, string TALHAO, string AGKID = null)
    {
      var atts = new List<Teltano.GeoAPI.Attribute>()
          {
            new Teltano.GeoAPI.Attribute("CLIENT", CLIENTE),
            new Teltano.GeoAPI.Attribute("FARM", FAZENDA),
            new Teltano.GeoAPI.Attribute("FIELD", TALHAO)
          };

      if (AGKID != null)
        atts.Add(new Teltano.GeoAPI.Attribute("AGKID", AGKID));

      return atts;
    }

    /// <summary>
    /// Instance variant that takes client, farm and field from the fields set by ExtraiDados; each
    /// optional value is added only when supplied, in the order AGKID, NAME, OPERATION, PRODUCT,
    /// DATE.
    /// </summary>
    private List<Teltano.GeoAPI.Attribute> AddDefaultAtts(string NOME = null, string OPERACAO = null, string PRODUTO = null,
      DateTime? DATA = null, string AGKID = null)
    {
      var atts = new List<Teltano.GeoAPI.Attribute>()
          {
            new Teltano.GeoAPI.Attribute("CLIENT", CLIENTE),
            new Teltano.GeoAPI.Attribute("FARM", FAZENDA),
            new Teltano.GeoAPI.Attribute("FIELD", TALHAO)
          };

      if (AGKID != null)
        atts.Add(new Teltano.GeoAPI.Attribute("AGKID", AGKID));
      if (NOME != null)
        atts.Add(new Teltano.GeoAPI.Attribute("NAME", NOME));
      if (OPERACAO != null)
        atts.Add(new Teltano.GeoAPI.Attribute("OPERATION", OPERACAO));
      if (PRODUTO != null)
        atts.Add(new Teltano.GeoAPI.Attribute("PRODUCT", PRODUTO));
      // ToLocalTime treats an Unspecified DateTime as UTC, so stored dates are shifted to the
      // machine's time zone.
      if (DATA.HasValue)
        atts.Add(new Teltano.GeoAPI.Attribute("DATE", DATA.Value.ToLocalTime()));

      return atts;
    }

    /// <summary>
    /// Maps an object type, operation or sensor key, compared in lowercase, to its localized label;
    /// unmatched keys keep their original text unless they contain "applied_rate". tipo must not be
    /// null, since it is lowercased first.
    /// </summary>
    internal static string NomeAmigavel(string tipo)
    {
      var AGKID_LAYER = tipo;
      switch (tipo.ToLowerInvariant())
      {
        case "boundary":
          AGKID_LAYER = I18n.TXT("@Trimble_obj_Boundary");
          break;

        case "curve":
          AGKID_LAYER = I18n.TXT("@Trimble_obj_ABCurve");
          break;

        case "abline":
          AGKID_LAYER = I18n.TXT("@Trimble_obj_ABLine");
          break;

        case "adaptive":
        case "multiline":
          AGKID_LAYER = I18n.TXT("@Trimble_obj_AdaptiveCurve");
          break;

        case "obstacle":
          AGKID_LAYER = I18n.TXT("@OBSTACLES").ToUpperInvariant();
          break;

        case "flag":
          AGKID_LAYER = I18n.TXT("@FLAGS").ToUpperInvariant();
          break;

        case "headland":
          AGKID_LAYER = I18n.TXT("@HEADLANDS").ToUpperInvariant();
          break;

        case "tracks":
          AGKID_LAYER = I18n.TXT("@TRACKS").ToUpperInvariant();
          break;

        case "pivot":
          AGKID_LAYER = I18n.TXT("@Adapt_obj_Pivot").ToUpperInvariant();
          break;

        case "tasks":
          AGKID_LAYER = I18n.TXT("@TASKS").ToUpperInvariant();
          break;

        case "task":
          AGKID_LAYER = I18n.TXT("@TASKS").ToUpperInvariant();
          // Drops the last character of the plural label when it has more than two characters, so
          // a five-letter label becomes four letters.
          AGKID_LAYER = (AGKID_LAYER.Length > 2) ? AGKID_LAYER.Substring(0, AGKID_LAYER.Length - 1) : AGKID_LAYER;
          break;

        case "planting":
        case "seeding":
          AGKID_LAYER = I18n.TXT("@Trimble_obj_Planting");
          break;
        case "harvest":
          AGKID_LAYER = I18n.TXT("@Trimble_obj_Harvest");
          break;
        case "spraying":
          AGKID_LAYER = I18n.TXT("@Trimble_obj_Spraying");
          break;
        case "spreading":
          AGKID_LAYER = I18n.TXT("@Trimble_obj_Spreading");
          break;
        case "landprep":
          AGKID_LAYER = I18n.TXT("@Trimble_obj_Tillage");
          break;
        case "farmmaint":
          AGKID_LAYER = I18n.TXT("@Trimble_obj_FarmMaint");
          break;
        case "transport":
          AGKID_LAYER = I18n.TXT("@Trimble_obj_Transport");
          break;
        case "unknown":
          AGKID_LAYER = I18n.TXT("@Trimble_obj_Unknown");
          break;
        case "other":
          AGKID_LAYER = I18n.TXT("@Trimble_obj_Unknown");
          break;
        case "pos_quality":
          AGKID_LAYER = I18n.TXT("@Trimble_ATT_pos_quality");
          break;
        case "gps_status":
          AGKID_LAYER = I18n.TXT("@Trimble_ATT_pos_quality");
          break;
        case "height":
          AGKID_LAYER = I18n.TXT("@Trimble_ATT_height");
          break;
        case "speed":
          AGKID_LAYER = I18n.TXT("@Trimble_ATT_speed");
          break;
        case "target_rate":
          AGKID_LAYER = I18n.TXT("@Adapt_ATT_TAXA_ALVO");
          break;

        case "area":
          AGKID_LAYER = I18n.TXT("@Trimble_ATT_area");
          break;

        case "xte":
          AGKID_LAYER = I18n.TXT("@Trimble_ATT_xte");
          break;

        case "width":
          AGKID_LAYER = I18n.TXT("@Trimble_ATT_width");
          break;

        case "moisture":
          AGKID_LAYER = I18n.TXT("@Trimble_ATT_moisture");
          break;

        default:
          if (tipo.ToLowerInvariant().Contains("applied_rate"))
            AGKID_LAYER = I18n.TXT("@Adapt_ATT_TAXA_APLI");
          break;
      }

      // An empty translation falls back to the original key.
      if (string.IsNullOrEmpty(AGKID_LAYER))
        AGKID_LAYER = tipo;

      return AGKID_LAYER;
      #endregion
    }

    private class IDS
    {
      public string CLIENTE_ID;
      public string CLIENTE_NOME;
      public string FAZENDA_ID;
      public string FAZENDA_NOME;
      public string TALHAO_ID;
      public string TALHAO_NOME;

      public IDS(string client_name, string client_id, string farm_name, string farm_id, string field_name, string field_id)
      {
        CLIENTE_NOME = client_name;
        CLIENTE_ID = client_id;
        FAZENDA_NOME = farm_name;
        FAZENDA_ID = farm_id;
        TALHAO_NOME = field_name;
        TALHAO_ID = field_id;
      }
    }

    public enum TrimbleFormat
    {
      AgData,
      AgGPS,
      Both
    }

    /// <summary>
    /// Wraps a Trimble task with its operation type, operation name and product for ExtraiTask; the
    /// one-argument constructor leaves the names empty and the product null.
    /// </summary>
    internal class TASK
    {
      public string OPERACAO_TIPO;
      public string OPERACAO_NOME;
      public string PRODUTO;
      public Trimble.Ag.FarmModel.Task TAREFA;
      public TASK(Trimble.Ag.FarmModel.Task task)
      {
        OPERACAO_NOME = string.Empty;
        OPERACAO_TIPO = string.Empty;
        TAREFA = task;
      }

      public TASK(string operacao_tipo, string operacao_nome, string produto, Trimble.Ag.FarmModel.Task task)
      {
        OPERACAO_TIPO = operacao_tipo;
        OPERACAO_NOME = operacao_nome;
        PRODUTO = produto;
        TAREFA = task;
      }
    }

    /// <summary>
    /// Pairs boundary polygons with an optional date, which ExtraiBoundaries writes as the DATE
    /// attribute.
    /// </summary>
    internal class BOUNDARY
    {
      public Trimble.Ag.FarmModel.Spatial.MultiPolygon POLYGONS;
      public DateTime? DATE;

      public BOUNDARY(Trimble.Ag.FarmModel.Spatial.MultiPolygon polygons, DateTime? date = null)
      {
        POLYGONS = polygons;
        DATE = date;
      }
    }
  }
}
