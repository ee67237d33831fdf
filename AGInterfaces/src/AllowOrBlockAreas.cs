/*
 * Filters fields and featuresets down to the parts that pass AGENGINE.AGE_CHECK against at least
 * one area in AGENGINE.AGE_ALLOWED_LIMITS_SELECTED, and registers field outer boundaries as named
 * areas. The Field overload rebuilds each field from its passing boundaries, headlands, adaptives,
 * AB curves, AB lines and flags. The Featureset overload does the same per feature, picking check
 * arguments by geometry type. RegisterAreas collects qualifying outer boundaries with matching
 * names and hands both lists to AREAS.AddNewArea_CRM.
 */
using AGE;
using AGAreaManager;
using System;
using System.Collections.Generic;
using System.Linq;
using Teltano.FieldData;
using Teltano.GeoAPI;
using NetTopologySuite.Features;
using Point = Teltano.FieldData.Point;
using Feature = NetTopologySuite.Features.Feature;

namespace AGInterfaces
{
    internal class AllowOrBlockAreas
    {
        /// <summary>
        /// Returns new Field objects and leaves the input untouched. Each element is checked
        /// against the allowed areas in order, and the break after the first pass keeps it from
        /// being added twice. With no allowed areas selected, nothing passes and the result is
        /// empty.
        /// </summary>
        internal static List<Field> AllowedAreas(List<Field> LFields)
        {
            var Allowed = AGENGINE.AGE_ALLOWED_LIMITS_SELECTED;
            var LFields_OUT = new List<Field>();

            foreach (var f in LFields)
            {
                // Starts empty; the name fields are copied only if the field ends up being kept.
                Field myField = new Field();
                foreach (var b in f.Boundaries)
                {
                    foreach (var areaList in Allowed)
                    {
                        // Boundaries are the only field elements checked with is_area_external
                        // true. Headlands and flags use 0.8 as the fourth argument, while
                        // adaptives, AB curves and AB lines use 0.5.
                        var result = AGENGINE.AGE_CHECK(areaList.ToCoordinateList_NTS(), b.Points.ToCoordinateList_NTS(), 1.0, 0.8, is_area_external: true, verbose: true);
                        if (result)
                        {
                            myField.Boundaries.Add(b);
                            break;
                        }
                    }
                }
                foreach (var h in f.Headlands)
                {
                    foreach (var areaList in Allowed)
                    {
                        var result = AGENGINE.AGE_CHECK(areaList.ToCoordinateList_NTS(), h.Points.ToCoordinateList_NTS(), 1.0, 0.8, is_area_external: false, verbose: true);
                        if (result)
                        {
                            myField.Headlands.Add(h);
                            break;
                        }
                    }
                }
                foreach (var l in f.Adaptives)
                {
                    foreach (var areaList in Allowed)
                    {
                        var result = AGENGINE.AGE_CHECK(areaList.ToCoordinateList_NTS(), l.Points.ToCoordinateList_NTS(), 1.0, 0.5, is_area_external: false, verbose: true);
                        if (result)
                        {
                            myField.Adaptives.Add(l);
                            break;
                        }
                    }
                }
                foreach (var l in f.ABCurves)
                {
                    foreach (var areaList in Allowed)
                    {
                        var result = AGENGINE.AGE_CHECK(areaList.ToCoordinateList_NTS(), l.Points.ToCoordinateList_NTS(), 1.0, 0.5, is_area_external: false, verbose: true);
                        if (result)
                        {
                            myField.ABCurves.Add(l);
                            break;
                        }
                    }
                }
                foreach (var l in f.ABLines)
                {
                    foreach (var areaList in Allowed)
                    {
                        // An AB line is checked only through its two endpoints A and B, passed as
                        // a two-point list.
                        var result = AGENGINE.AGE_CHECK(areaList.ToCoordinateList_NTS(), (new List<Point> { l.A, l.B }).ToCoordinateList_NTS(), 1.0, 0.5, is_area_external: false, verbose: true);
                        if (result)
                        {
                            myField.ABLines.Add(l);
                            break;
                        }
                    }
                }
                foreach (var l in f.Flags)
                {
                    foreach (var areaList in Allowed)
                    {
                        // A flag is checked as a one-point list built from its Point.
                        var result = AGENGINE.AGE_CHECK(areaList.ToCoordinateList_NTS(), (new List<Point> { l.Point }).ToCoordinateList_NTS(), 1.0, 0.8, is_area_external: false, verbose: true);
                        if (result)
                        {
                            myField.Flags.Add(l);
                            break;
                        }
                    }
                }

                // A field with no passing element of any kind is dropped entirely rather than
                // returned empty.
                if (myField.ABCurves.Count > 0 || myField.ABLines.Count > 0 || myField.Adaptives.Count > 0 || myField.Boundaries.Count > 0 || myField.Flags.Count > 0 || myField.Headlands.Count > 0)
                {
                    myField.ClientName = f.ClientName;
                    myField.FarmName = f.FarmName;
                    myField.FieldName = f.FieldName;
                    LFields_OUT.Add(myField);
                }
            }

            return LFields_OUT;
        }
        /// <summary>
        /// Same filtering for featuresets: features are converted to NetTopologySuite form for the
        /// check and converted back when kept.
        /// </summary>
        internal static List<Featureset> AllowedAreas(List<Featureset> LFeaturesets)
        {
            var Allowed = AGENGINE.AGE_ALLOWED_LIMITS_SELECTED;
            var LFeaturesetOut = new List<Featureset>();

            foreach (var f in LFeaturesets)
            {
                // The output keeps the source's geometry type and EPSG, so kept features stay in
                // the same coordinate system.
                var myFeatureset = new Featureset(f.GeometryType);
                myFeatureset.EPSG = f.EPSG;
                List<Feature> features = f.To_NTS_Featureset();

                for (var i = 0; i < features.Count; i++)
                {
                    Feature feature = features[i];
                    bool toBreak = false;
                    foreach (var areaList in Allowed)
                    {
                        // A geometry type outside these four cases leaves toBreak false, so such
                        // features are never kept. POLYGON and MULTIPOLYGON use identical
                        // arguments, with all of a multipolygon's vertices passed as one flat
                        // coordinate list.
                        switch (f.GeometryType)
                        {
                            case GeometryType.POINT:
                                toBreak = AGENGINE.AGE_CHECK(areaList.ToCoordinateList_NTS(), feature.Geometry.Coordinates.ToList(), 1.0, 0.8, is_area_external: false, verbose: true);
                                break;
                            case GeometryType.LINE:
                                toBreak = AGENGINE.AGE_CHECK(areaList.ToCoordinateList_NTS(), feature.Geometry.Coordinates.ToList(), 1.0, 0.5, is_area_external: false, verbose: true);
                                break;
                            case GeometryType.POLYGON:
                                toBreak = AGENGINE.AGE_CHECK(areaList.ToCoordinateList_NTS(), feature.Geometry.Coordinates.ToList(), 1.0, 0.8, is_area_external: true, verbose: true);
                                break;
                            case GeometryType.MULTIPOLYGON:
                                toBreak = AGENGINE.AGE_CHECK(areaList.ToCoordinateList_NTS(), feature.Geometry.Coordinates.ToList(), 1.0, 0.8, is_area_external: true, verbose: true);
                                break;
                        }

                        if (toBreak)
                        {
                            myFeatureset.AddFeature(feature.To_Teltano_Feature());
                            break;
                        }
                    }
                }
                // Featuresets with no surviving features are left out of the result.
                if (myFeatureset.Features.Count > 0)
                {
                    LFeaturesetOut.Add(myFeatureset);
                }
            }
            return LFeaturesetOut;
        }

        /// <summary>
        /// Only boundaries of type OuterBoundary with at least three points are registered; a null
        /// Points list makes the ?.Count comparison false, so it is skipped. names and areas are
        /// parallel lists sharing an index. For client "A", farm "B", field "C" the name is
        /// "[A][B][C]", repeated if a field has several outer boundaries.
        /// </summary>
        internal static bool RegisterAreas(List<Field> LFields, int EPSG_IN)
        {
            var names = new List<string>();
            var areas = new List<List<Point>>();

            foreach (var f in LFields)
            {
                foreach (var b in f.Boundaries)
                {
                    if (b.Type == Boundary.BoundaryType.OuterBoundary)
                    {
                        if (b.Points?.Count >= 3)
                        {
                            string name = "[" + f.ClientName + "][" + f.FarmName + "][" + f.FieldName + "]";
                            names.Add(name);
                            areas.Add(b.Points);
                        }
                    }
                }
            }
            // Returns false without calling AddNewArea_CRM when nothing qualified; otherwise
            // returns that call's result.
            if (areas.Count > 0)
                return AREAS.AddNewArea_CRM(areas, names, EPSG_IN, true);
            else
                return false;
        }
    }
}
