/*
 * Converts ADAPT guidance patterns and flag reference layers into Featureset objects. Each method
 * first sorts the source shapes into lists by kind. Then, for each list that holds data, it checks
 * the coordinate system against the first coordinate with IMPORT.CS_CHECK and builds a featureset
 * with ToFeatureset. Both methods read and write the EPSG_OUT field, so the system found for one
 * list is the starting value for the next check and for later calls. CLIENTE, FAZENDA and TALHAO
 * are passed into every featureset built.
 */
using AgGateway.ADAPT.ApplicationDataModel.ADM;
using AgGateway.ADAPT.ApplicationDataModel.Common;
using AgGateway.ADAPT.ApplicationDataModel.Equipment;
using AgGateway.ADAPT.ApplicationDataModel.Guidance;
using AgGateway.ADAPT.ApplicationDataModel.LoggedData;
using AgGateway.ADAPT.ApplicationDataModel.ReferenceLayers;
using AgGateway.ADAPT.ApplicationDataModel.Representations;
using AgGateway.ADAPT.ApplicationDataModel.Shapes;
using AgGateway.ADAPT.PluginManager;
using AGE;
using AGK_Translation_Loader;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Teltano.FieldData;
using Teltano.GeoAPI;
using Point = AgGateway.ADAPT.ApplicationDataModel.Shapes.Point;
using Polygon = AgGateway.ADAPT.ApplicationDataModel.Shapes.Polygon;
using MultiPolygon = AgGateway.ADAPT.ApplicationDataModel.Shapes.MultiPolygon;

namespace AGInterfaces.Models
{
    partial class ADAPT
    {
        private (bool sucess, Featureset data) ExtraiGuidances(Trajetorias guidances)
        {
            // Line geometry is the default. A pivot pattern replaces this with a point featureset,
            // and this object is returned as is only when an early return happens or no list holds
            // data.
            Featureset retorno = new Featureset(GeometryType.Line);

            bool imported = false;
            // AB lines, AB curves and adaptive curves all collect here, each tagged with a short
            // kind code (LAB, CAB, ADA) and the guidance name.
            List<LINHAS> INTERCALAD = new List<LINHAS>();
            List<SpatialValue> PONTO = new List<SpatialValue>();
            foreach (int gpId in guidances.GuidancePatternIds)
            {
                // Patterns are matched on the catalog reference id. Find returns null when no
                // pattern has that id.
                var gp = _catalog.GuidancePatterns.Find(x => x.Id.ReferenceId == gpId);
                if (gp == null)
                {
                    // A missing id ends the whole method at once with imported false. Lines or
                    // points already collected for earlier ids are not converted.
                    return (imported, retorno);
                }

                // The TIPO text, compared against translated labels, picks how every pattern in
                // the set is cast. A pattern of another runtime type makes the cast throw
                // InvalidCastException.
                if (guidances.TIPO == I18n.TXT("@Adapt_obj_AbLine"))
                {

                    // Only points A and B are kept, so each AB line becomes a two-point line.
                    var teste = (AbLine)gp;

                    #region FIX Marco Zero
                    if (teste.A.X == 0)
                    {
                        // A zero X or Y on point A skips only this pattern, so the patterns after
                        // it are still read.
                        continue;
                    }
                    if (teste.A.Y == 0)
                    {
                        continue;
                    }
                    #endregion

                    List<Point> Pontos = new List<Point>()
                    {
                        teste.A,
                        teste.B,
                    };
                    INTERCALAD.Add(new LINHAS(Pontos, "LAB", guidances.NOME));
                }
                else if (guidances.TIPO == I18n.TXT("@Adapt_obj_AbCurve"))
                {
                    var teste = (AbCurve)gp;

                    #region FIX Marco Zero
                    // Only the first point of the first line string is tested. If Points is null,
                    // the null-conditional makes the comparison false, so the curve is not skipped
                    // here.
                    if (teste.Shape[0].Points?[0].X == 0)
                    {
                        // As with the AB line, a zero first coordinate skips only this curve, and
                        // the remaining pattern ids are still read.
                        continue;
                    }
                    if (teste.Shape[0].Points?[0].Y == 0)
                    {
                        continue;
                    }
                    #endregion
                    //caso o shape_Contains -> significa que o lineString é o número maximo de repetições do ABCURVE, logo será considerado a ultimo
                    INTERCALAD.Add(new LINHAS
                    (
                        teste.Shape[teste.Shape.Count - 1].Points,
                        "CAB",
                        guidances.NOME
                    ));
                }
                else if (guidances.TIPO == I18n.TXT("@Adapt_obj_AdaptiveCurve"))
                {
                    #region Adaptive Curve
                    // Adaptive curves share the AbCurve type but, unlike AB curves, keep every
                    // line string of the shape as its own line.
                    var teste = (AbCurve)gp;
                    foreach (LineString line in teste.Shape)
                    {
                        // Empty line strings are skipped before Points[0] is read, which would
                        // otherwise throw.
                        if (line.Points.Count == 0)
                        {
                            continue;
                        }
                        #region FIX Marco Zero
                        // The zero check runs per line string, so one line starting at a zero
                        // coordinate is dropped while its siblings are kept.
                        if (line.Points?[0].X == 0)
                        {
                            continue;
                        }
                        if (line.Points?[0].Y == 0)
                        {
                            continue;
                        }
                        #endregion

                        INTERCALAD.Add(new LINHAS
                        (
                            line.Points,
                            "ADA",
                            guidances.NOME
                        ));
                    }
                    #endregion
                }
                else if (guidances.TIPO == I18n.TXT("@Adapt_obj_Pivot"))
                {
                    #region Pivot
                    retorno = new Featureset(GeometryType.Point);

                    var teste = (PivotGuidancePattern)gp;
                    // The centre's Y becomes latitude and X becomes longitude below, so X and Y
                    // are read as longitude and latitude.
                    double? x = teste.Center.X;
                    double? y = teste.Center.Y;
                    double? z = teste.Center.Z;
                    // NAME comes from the pattern's own description rather than the guidance name
                    // used for lines.
                    List<MeterValue> extras = new List<MeterValue>()
                    {
                        new MeterValue(){key =  "NAME", value = teste.Description},
                        new MeterValue(){key = "TYPE", value = I18n.TXT("@Adapt_obj_Pivot")}

                    };
                    SpatialValue sv = new SpatialValue
                    {
                        productId = null,
                        latitude = y.Value,
                        longitude = x.Value,
                        elevation = z,
                        atts = extras
                    };
                    lock (PONTO)
                    {
                        PONTO.Add(sv);
                    }
                    #endregion
                }
            }
            // Lines and points are checked separately, each with its own first coordinate. If both
            // lists hold data, the point result replaces the line result in retorno.
            if (INTERCALAD.Count > 0)
            {
                (bool sucess, int epsg) epsg = IMPORT.CS_CHECK(INTERCALAD[0].PONTOS[0].Y, INTERCALAD[0].PONTOS[0].X, EPSG_OUT);
                // EPSG_OUT takes the returned code even when the check fails, so a failed check
                // still changes the shared value.
                EPSG_OUT = epsg.epsg;
                if (!epsg.sucess)
                {
                    return (false, retorno);
                }

                retorno.EPSG = EPSG_OUT;

                // The featureset built by ToFeatureset replaces retorno, so the EPSG set on the
                // previous line applies only to the object being discarded.
                retorno = ToFeatureset(INTERCALAD, CLIENTE, FAZENDA, TALHAO, null, retorno.GeometryType, null, EPSG_OUT);
                // imported is set only after a successful check, so a failed check returns false
                // even when points follow.
                imported = true;
            }
            if (PONTO.Count > 0)
            {
                (bool sucess, int epsg) epsg = IMPORT.CS_CHECK(PONTO[0].latitude, PONTO[0].longitude, EPSG_OUT);
                EPSG_OUT = epsg.epsg;
                if (!epsg.sucess)
                {
                    return (false, retorno);
                }
                retorno.EPSG = EPSG_OUT;
                // The point overload of ToFeatureset takes no geometry type or timestamp. The
                // result here replaces any line featureset built above.
                retorno = ToFeatureset(PONTO, CLIENTE, FAZENDA, TALHAO, null, EPSG_OUT);
                imported = true;
            }
            return (imported, retorno);
        }

        /// <summary>
        /// Converts flag reference layers into one featureset. Multipoints become points, polygon
        /// exterior rings become boundary polygons, and line strings become lines. When several kinds
        /// are present, the last one converted, in the order points, boundaries, lines, is
        /// returned.
        /// </summary>
        private (bool sucess, Featureset data) ExtraiFlags(Flags LFlags)
        {
            // This initial featureset is returned only when nothing of a handled kind is found or
            // a check fails before conversion. Shapes of other types fall through the switch and
            // are ignored.
            Featureset retorno = new Featureset(GeometryType.Points);

            bool imported = false;
            List<SpatialValue> PONTO = new List<SpatialValue>();
            List<LINHAS> INTERCALAD = new List<LINHAS>();
            List<LINHAS> BOUNDARY = new List<LINHAS>();
            // Both timestamps stay at the default DateTime when no line string or polygon is
            // found. Each is overwritten by every later layer of its kind, so the last such
            // layer's time scope wins.
            DateTime dataHora = new DateTime();
            DateTime dataHoraBoundary = new DateTime();
            foreach (ShapeReferenceLayer _SHAPELAYER in LFlags.FLAGS)
            {
                foreach (ShapeLookup item in _SHAPELAYER.ShapeLookups)
                {
                    ShapeTypeEnum itemType = item.Shape.Type;
                    switch (itemType)
                    {

                        case ShapeTypeEnum.MultiPoint:
                            {
                                // A new point featureset is made for every multipoint shape. It is
                                // replaced by ToFeatureset whenever the points pass the coordinate
                                // check.
                                retorno = new Featureset(GeometryType.Point);
                                foreach (Point v in ((MultiPoint)item.Shape).Points)
                                {
                                    double? x = v.X;
                                    double? y = v.Y;
                                    double? z = v.Z;
                                    // The time comes from the layer's first time scope, converted
                                    // to local time. When TimeStamp1 is null the tick-zero
                                    // DateTime is used. The same value is computed for every point
                                    // of the layer.
                                    DateTime timeStamp = _SHAPELAYER.TimeScopes[0].TimeStamp1?.ToLocalTime() ?? new DateTime(0);

                                    List<MeterValue> extras = new List<MeterValue>()
                                    {
                                        new MeterValue() { key = "NAME", value = LFlags.NOME },
                                        new MeterValue() { key = "TYPE", value = I18n.TXT("@Adapt_obj_Flags") }
                                    };
                                    SpatialValue sv = new SpatialValue
                                    {
                                        productId = null,
                                        latitude = y.Value,
                                        longitude = x.Value,
                                        elevation = z,
                                        atts = extras,
                                        timeStamp = timeStamp
                                    };
                                    lock (PONTO)
                                    {
                                        PONTO.Add(sv);
                                    }
                                }
                                break;
                            }
                        case ShapeTypeEnum.MultiPolygon:
                            {
                                // Only exterior rings are taken, so holes in these polygons are
                                // not carried into the boundary.
                                foreach (Polygon v in ((MultiPolygon)item.Shape).Polygons)
                                {
                                    BOUNDARY.Add(new LINHAS
                                    (
                                        v.ExteriorRing.Points,
                                        "BIN",
                                        NomeAmigavel(LFlags.NOME)
                                    ));
                                }
                                dataHoraBoundary = _SHAPELAYER.TimeScopes[0].TimeStamp1?.ToLocalTime() ?? new DateTime(0);
                                break;
                            }
                        case ShapeTypeEnum.LineString:
                            {
                                LineString v = (LineString)item.Shape;
                                INTERCALAD.Add(new LINHAS
                                (
                                    v.Points,
                                    "ADA",
                                    NomeAmigavel(LFlags.NOME)
                                ));
                                dataHora = _SHAPELAYER.TimeScopes[0].TimeStamp1?.ToLocalTime() ?? new DateTime(0);
                                break;
                            }
                    }
                }
            }
            (bool sucess, int epsg) epsg;
            // Each kind is checked in turn with the EPSG_OUT left by the kind before. For example,
            // if points set EPSG_OUT, the boundary check then starts from that code.
            if (PONTO.Count > 0)
            {
                SpatialValue _sv = PONTO[0];
                // Only the first point is checked, so all flag points are assumed to share its
                // coordinate system.
                epsg = IMPORT.CS_CHECK(_sv.latitude, _sv.longitude, EPSG_OUT);
                EPSG_OUT = epsg.epsg;
                if (!epsg.sucess)
                {
                    // A failed point check stops before boundaries and lines are looked at, even
                    // if they would pass.
                    return (false, retorno);
                }

                retorno.EPSG = EPSG_OUT;

                // When boundaries or lines follow, this featureset is replaced and only the last
                // kind converted is returned.
                retorno = ToFeatureset(PONTO, CLIENTE, FAZENDA, TALHAO, null, EPSG_OUT);
                imported = true;
            }
            if (BOUNDARY.Count > 0)
            {
                // The Y of the first ring's first point is passed as latitude and X as longitude,
                // as for the points above.
                epsg = IMPORT.CS_CHECK(BOUNDARY[0].PONTOS[0].Y, BOUNDARY[0].PONTOS[0].X, EPSG_OUT);
                EPSG_OUT = epsg.epsg;
                if (!epsg.sucess)
                {
                    return (false, retorno);
                }

                retorno.EPSG = EPSG_OUT;
                // Boundary rings are passed as polygons.
                retorno = ToFeatureset(BOUNDARY, CLIENTE, FAZENDA, TALHAO, I18n.TXT("@Adapt_obj_Flags"), GeometryType.Polygon, dataHoraBoundary, EPSG_OUT);
                imported = true;
            }
            if (INTERCALAD.Count > 0)
            {
                // The line check reuses the code accepted for boundaries or points, if either ran.
                epsg = IMPORT.CS_CHECK(INTERCALAD[0].PONTOS[0].Y, INTERCALAD[0].PONTOS[0].X, EPSG_OUT);
                EPSG_OUT = epsg.epsg;
                if (!epsg.sucess)
                {
                    return (false, retorno);
                }

                retorno.EPSG = EPSG_OUT;
                // The line featureset carries the time of the last line-string layer, kept
                // separately from the boundary time.
                retorno = ToFeatureset(INTERCALAD, CLIENTE, FAZENDA, TALHAO, I18n.TXT("@Adapt_obj_Flags"), GeometryType.Line, dataHora, EPSG_OUT);
                imported = true;
            }
            return (imported, retorno);
        }
    }
}
