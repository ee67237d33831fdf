/*
 * Works on the active layout of the form's VectorDraw document and on the classification records
 * held by AGENGINE. Ids_Crossing_Polygon takes a polygon entity, pre-selects the entities crossing
 * it, and confirms each one with AGENGINE.AGE_TOUCHES. Each confirmed polyline or point is stored
 * as a classification record through AGE_ADD_CLASSIFICATION. The two recolouring methods reload
 * those records and change entity colours depending on whether a record has Client, Type or Group
 * filled. The export handler sends either the classification file or a user selection (converted
 * by ToFeatureset) to the EXPORT dialog. The covered-deletion handler loops over user picks,
 * deleting a covering polygon and the guide or crop lines inside it. Both handlers wrap their work
 * between commandInit and a commandEnd in finally.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Teltano;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.ActionUtilities;
using VectorDraw.Professional.vdPrimaries;
using VectorDraw.Professional.vdCollections;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Generics;
using VectorDraw.Actions;
using VectorDraw.Geometry;
using VDraw = VectorDraw.Professional;
using VectorDraw.Professional.Constants;
using VectorDraw.Professional.vdCommandLine;
using Teltano.Shapefile;
using Teltano.FieldData;
using Teltano.GeoAPI;
using AGInterfaces;
using AGInterfaces.Models;
using AGE;
using AGK_Translation_Loader;
using System.Runtime.Remoting.Activation;
using NetTopologySuite.IO;
using NetTopologySuite.Geometries;
using NetTopologySuite;
using APObject = AGInterfaces.Models.CLASSIFICATION_DATA.APObject;
using GeometryType = Teltano.GeoAPI.GeometryType;

namespace IxlaBex
{
  public partial class Form1 : Form
  {
    #region COMMANDS

    /// <summary>
    /// Find a list of ids from all objects touching the polygon id.
    /// </summary>
    /// <param name="IDPOL">The id of the polygon.</param>
    /// <returns>List<int> A list containing all ids that touching the polygon.</returns>
    public List<int> Ids_Crossing_Polygon(int IDPOL, CLASSIFICATION_RET ret)
    {
      // Result list of touching entity ids. It stays empty when IDPOL is 0, the id is not found,
      // or nothing passes the touch test. If an exception is caught it is returned holding
      // whatever was collected before the failure.
      List<int> I_Ids_Crossing_Polygon = new List<int>();
      try
      {
        // Navigate through all the entities.
        if (IDPOL != 0)
        {
          VDraw.vdPrimaries.vdFigure R_FigPol = this.doc.ActiveLayOut.Entities.FindFromId(IDPOL);
          if (R_FigPol != null) // As R_FigPol for nulo, contenue assim para evitar erro.
          {
            vdPolyline R_pol = R_FigPol as vdPolyline;
            List<Coordinate> R_poly = new List<Coordinate>();
            for (int UI_Vertice = 0; UI_Vertice < R_pol.VertexList.Count; UI_Vertice++)
              R_poly.Add(new Coordinate(R_pol.VertexList[UI_Vertice].x, R_pol.VertexList[UI_Vertice].y));

            // Only a flag exactly equal to PlFlagCLOSE closes the ring. The first vertex is then
            // repeated, so a 4-vertex square yields 5 coordinates with the first equal to the
            // last.
            if (R_pol.Flag == VectorDraw.Professional.Constants.VdConstPlineFlag.PlFlagCLOSE)
              R_poly.Add(new Coordinate(R_pol.VertexList[0].x, R_pol.VertexList[0].y));

            if (R_poly != null && R_poly.Count > 0)
            {
              // The selection is attached to this document through SetUnRegisterDocument before
              // Select, so Select searches this document's entities.
              vdSelection Selection = new vdSelection();
              Selection.SetUnRegisterDocument(this.doc);
              gPoints pts = new gPoints();
              for (int UI_Coord = 0; UI_Coord < R_poly.Count; UI_Coord++)
              {
                pts.Add(new gPoint(R_poly[UI_Coord].X, R_poly[UI_Coord].Y, 0.0));
              }
              // The crossing-window polygon select is only a coarse pre-filter: it returns
              // entities inside or crossing the polygon. The precise decision is made per entity
              // by AGE_TOUCHES below.
              bool selected = Selection.Select(VectorDraw.Render.RenderSelect.SelectingMode.CrossingWindowPolygon, pts); // select the entities that crossing the polyline.

              #region Classifica POL, Line e Point

              if (selected)
              {
                for (int UI_SLine = 0; UI_SLine < Selection.Count; UI_SLine++)
                {
                  bool bl_Closed = false;
                  // Types are compared by full name string, so only exact vdPolyline and vdPoint
                  // entities are considered. Any other selected entity type is ignored and never
                  // reaches the result.
                  if (Selection[UI_SLine].GetType().ToString() == "VectorDraw.Professional.vdFigures.vdPolyline" || Selection[UI_SLine].GetType().ToString() == "VectorDraw.Professional.vdFigures.vdPoint")
                  {
                    int I_SelectedID = Selection[UI_SLine].Id;
                    // The entity is fetched again from the active layout by the selected id, and
                    // that fetched figure is the one classified.
                    VDraw.vdPrimaries.vdFigure Fig = this.doc.ActiveLayOut.Entities.FindFromId(I_SelectedID);
                    List<Coordinate> S_Line = new List<Coordinate>();
                    bool touches = false;

                    // class_type is chosen per entity: a closed polyline becomes "BEX", an open
                    // one "ADA", and a point "FLG". The same string is passed both as the record
                    // Type and as the last argument of AGE_ADD_CLASSIFICATION.
                    string class_type = "";
                    List<Teltano.FieldData.Point> R_Poly2 = new List<Teltano.FieldData.Point>();

                    if (Fig.GetType().ToString() == "VectorDraw.Professional.vdFigures.vdPolyline")
                    {
                      vdPolyline R_Line = Fig as vdPolyline;

                      // Two parallel vertex lists are built. S_Line holds 2D coordinates for the
                      // touch test; R_Poly2 keeps x, y, z and is stored as the record's Coords.
                      for (int UI_Vertice = 0; UI_Vertice < R_Line.VertexList.Count; UI_Vertice++)
                        S_Line.Add(new Coordinate(R_Line.VertexList[UI_Vertice].x, R_Line.VertexList[UI_Vertice].y));
                      for (int UI_Vertice = 0; UI_Vertice < R_Line.VertexList.Count; UI_Vertice++)
                        R_Poly2.Add(new Teltano.FieldData.Point(R_Line.VertexList[UI_Vertice].x, R_Line.VertexList[UI_Vertice].y, R_Line.VertexList[UI_Vertice].z));

                      if (R_Line.Flag == VectorDraw.Professional.Constants.VdConstPlineFlag.PlFlagCLOSE)
                      {
                        S_Line.Add(new Coordinate(R_Line.VertexList[0].x, R_Line.VertexList[0].y));
                        R_Poly2.Add(new Teltano.FieldData.Point(R_Line.VertexList[0].x, R_Line.VertexList[0].y, R_Line.VertexList[0].z));

                        class_type = "BEX";
                        bl_Closed = true;
                      }
                      else
                      {
                        class_type = "ADA";
                      }

                      // Polylines are tested in "CURVA" mode and points in "PONTO" mode; the
                      // engine interprets the mode string.
                      touches = AGENGINE.AGE_TOUCHES(R_poly, S_Line, "CURVA");
                      if (touches)
                      {
                        // The record is keyed by the entity handle as a string, and Client, Farm,
                        // Field and Group are copied from ret. Export later looks entities up
                        // again by this handle.
                        APObject R_FARMCALC_DATA = new APObject();
                        R_FARMCALC_DATA.Code = R_Line.Handle.ToString();
                        R_FARMCALC_DATA.Coords = R_Poly2;
                        R_FARMCALC_DATA.Client = ret.Client;
                        R_FARMCALC_DATA.Farm = ret.Farm;
                        R_FARMCALC_DATA.Field = ret.Field;
                        R_FARMCALC_DATA.Type = class_type;
                        R_FARMCALC_DATA.Group = ret.Group;
                        // Rate is filled only for closed polylines, from getRateValue; open
                        // polylines leave it at its default.
                        if (bl_Closed)
                        {
                          R_FARMCALC_DATA.Rate = getRateValue(R_Line);
                        }
                        // The three flags from ret travel with the record, so the engine receives
                        // the same options that produced ret.
                        AGENGINE.AGE_ADD_CLASSIFICATION(R_FARMCALC_DATA, ret.b_CFT, ret.b_Type, ret.b_Group, class_type);
                      }
                    }
                    else if (Fig.GetType().ToString() == "VectorDraw.Professional.vdFigures.vdPoint")
                    {
                      vdPoint R_Line = Fig as vdPoint;

                      if (R_Line != null) // Para o C# não reclamar de nulo
                      {
                        S_Line.Add(new Coordinate(R_Line.InsertionPoint.x, R_Line.InsertionPoint.y));
                        R_Poly2.Add(new Teltano.FieldData.Point(R_Line.InsertionPoint.x, R_Line.InsertionPoint.y, R_Line.InsertionPoint.z));

                        class_type = "FLG";

                        touches = AGENGINE.AGE_TOUCHES(R_poly, S_Line, "PONTO");

                        if (touches)
                        {
                          APObject R_FARMCALC_DATA = new APObject();
                          R_FARMCALC_DATA.Code = R_Line.Handle.ToString();
                          R_FARMCALC_DATA.Coords = R_Poly2;
                          R_FARMCALC_DATA.Client = ret.Client;
                          R_FARMCALC_DATA.Farm = ret.Farm;
                          R_FARMCALC_DATA.Field = ret.Field;
                          R_FARMCALC_DATA.Type = class_type;
                          R_FARMCALC_DATA.Group = ret.Group;
                          AGENGINE.AGE_ADD_CLASSIFICATION(R_FARMCALC_DATA, ret.b_CFT, ret.b_Type, ret.b_Group, class_type);
                        }
                      }
                    }
                    // The id is added only when the touch test passed. Entities picked by the
                    // crossing window but rejected by AGE_TOUCHES are not returned and not
                    // classified.
                    if (touches)
                      I_Ids_Crossing_Polygon.Add(I_SelectedID);
                  }
                }
              }

              #endregion
            }
          }
        }
      }
      catch (Exception e) // If an exception occurs show a message box.
      {
        // Any failure is reported in a message box instead of propagating, and execution continues
        // to the return below.
        MessageBox.Show(e.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
      return I_Ids_Crossing_Polygon;
    }

    /// <summary>
    /// Reloads the records and recolours, through TrocaCorObj, each record that has a non-empty
    /// field among those enabled by the flags. For example, with only b_CFT true, a record with
    /// Client "" and Type "BEX" is left unchanged. Entities without a record are not touched.
    /// </summary>
    private void escureceClassificados(bool b_CFT, bool b_Type, bool b_Group)
    {
      // Deixar tudo transparente
      AGENGINE.AGE_READ_CLASSIFICATION();
      
      foreach (APObject R_CLA_ObjRec in AGENGINE._CLA_DATA.APObjects)
      {
        bool clasf = false;
        // The tests compare against "" only, so a null field counts as filled.
        if (b_CFT)
          if (R_CLA_ObjRec.Client != "")
            clasf = true;

        if (b_Type)
          if (R_CLA_ObjRec.Type != "")
            clasf = true;

        if (b_Group)
          if (R_CLA_ObjRec.Group != "")
            clasf = true;

        // The colour has alpha 0 and RGB 45,45,45.
        if (clasf)
          TrocaCorObj(R_CLA_ObjRec.Code, System.Drawing.Color.FromArgb(0, 45, 45, 45));
      }

      // RegenAll redraws the document so the colour changes become visible.
      this.doc.CommandAction.RegenAll();
    }

    /// <summary>
    /// First paints every non-deleted entity with alpha 0 and RGB 130,130,130. It then calls the
    /// one-argument TrocaCorObj for each record that has any of Client, Type or Group non-empty;
    /// this test checks all three fields regardless of the flags.
    /// </summary>
    private void escureceNaoClassificados(bool b_CFT, bool b_Type, bool b_Group)
    {
      // Deixar tudo transparente
      AGENGINE.AGE_READ_CLASSIFICATION();

      for (int UI_Entities = 0; UI_Entities < this.doc.ActiveLayOut.Entities.Count; UI_Entities++)
      {
        // Deleted entities remain in the collection with Deleted set, so they are skipped here.
        if (!this.doc.ActiveLayOut.Entities[UI_Entities].Deleted) //Checa se não está deletada
          this.doc.ActiveLayOut.Entities[UI_Entities].PenColor.SystemColor = System.Drawing.Color.FromArgb(0, 130, 130, 130);
      }
      
      foreach (APObject R_CLA_ObjRec in AGENGINE._CLA_DATA.APObjects)
      {
        bool clasf = false;
        if (R_CLA_ObjRec.Client != "" || R_CLA_ObjRec.Type != "" || R_CLA_ObjRec.Group != "")
          clasf = true;

        if (clasf)
          TrocaCorObj(R_CLA_ObjRec.Code);
      }

      this.doc.CommandAction.RegenAll();
    }

    private void escureceEntidades(bool escurece)
    {
    }

    private void exportStripButton_Click(object sender, EventArgs e)
    {
      // A failed login returns before commandInit, so commandEnd does not run on that path. Every
      // later return inside try still passes through the finally block.
      if (!verifyLogin(true)) return;
      buttonHelpLink("exportButton");
      commandInit("GOEXP", true, true, false, true, sender);
        try
        {
          #region ExportObjectsToShapefile

          // When a classification file exists, the user chooses between exporting classified data
          // (Yes) and exporting a selection (No). Without the file, the handler goes straight to
          // the selection export.
          if (File.Exists(AGENGINE.AGE_CLA_FILENAME))
          {
            aePurgeClass();
            DialogResult response = MessageBox.Show(I18n.TXT("@GOFARM_string1"), I18n.TXT("@GOFARM_string2"), MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
            if (response == DialogResult.Cancel) return; // Operation canceled by the user.

            if (response == DialogResult.Yes)
            {
              // BKP_APObjects and bkp_file keep the original record list contents and file name,
              // so the finally block can put the engine back as it was.
              List<APObject> BKP_APObjects = new List<APObject>();
              List<APObject> New_APObjects = new List<APObject>();
              List<string> HandlesToRemove = new List<string>();
              string bkp_file = AGENGINE.AGE_CLA_FILENAME;
              try
              {
                foreach (APObject R_CLA_ObjRec in AGENGINE._CLA_DATA.APObjects)
                {
                  BKP_APObjects.Add(R_CLA_ObjRec); // Backup in case of error

                  string att = R_CLA_ObjRec.Code;
                  int intValue;
                  // Codes that parse as decimal integers are rewritten in hex before building the
                  // handle; for example "255" becomes "FF". Non-numeric codes pass through
                  // unchanged.
                  bool isInteger = int.TryParse(att, out intValue);
                  if (isInteger)
                    att = intValue.ToString("X");

                  VectorDraw.Professional.vdObjects.vdHandle R_handle = new VectorDraw.Professional.vdObjects.vdHandle(att);
                  VectorDraw.Professional.vdObjects.vdObject R_vdObject = doc.FindFromHandle(R_handle, typeof(VectorDraw.Professional.vdObjects.vdObject));
                  int R_Id = R_vdObject.Id;

                  VDraw.vdPrimaries.vdFigure R_Fig = doc.ActiveLayOut.Entities.FindFromId(R_Id);
                  // Only records whose entity sits on a layer that is not frozen, not locked and
                  // switched on are kept for export.
                  if (!R_Fig.Layer.Frozen && !R_Fig.Layer.Lock && R_Fig.Layer.On)
                    New_APObjects.Add(R_CLA_ObjRec);
                }
                // The filtered list temporarily replaces the engine's list. The file name gets a "
                // - TEMP.AGM" suffix, so the write goes to a separate file and leaves the original
                // file untouched.
                AGENGINE._CLA_DATA.APObjects = New_APObjects;
                AGENGINE.AGE_CLA_FILENAME += " - TEMP.AGM";
                AGENGINE.AGE_WRITE_CLASSIFICATION();

                // The fields are read back from the temporary file and handed to the EXPORT
                // dialog. The EPSG code is the first ';'-separated part of _CS converted to int; a
                // non-numeric value throws and reaches the outer catch.
                List<Teltano.FieldData.Field> Fields = CLASSIFICATION_DATA.ToLFields(AGENGINE.AGE_CLA_FILENAME);
                EXPORT Export = new EXPORT(secret, Convert.ToInt32(_CS.Split(';')[0]), Fields, false);
                Export.ShowDialog();
              }
              finally
              {
                // The temporary file is deleted only if the name was actually changed. The name is
                // then restored in every case.
                if (AGENGINE.AGE_CLA_FILENAME != bkp_file && File.Exists(AGENGINE.AGE_CLA_FILENAME))
                  File.Delete(AGENGINE.AGE_CLA_FILENAME);

                AGENGINE.AGE_CLA_FILENAME = bkp_file;
                // The list is restored only if it is still the filtered one. If a failure happened
                // before the swap, the engine's list was never replaced, so nothing is put back.
                if (AGENGINE._CLA_DATA.APObjects == New_APObjects)
                  AGENGINE._CLA_DATA.APObjects = BKP_APObjects;
              }
            }
            else if (response == DialogResult.No)
            {
              // Substring(1) drops the first character of the translated prompt. The
              // null-conditional check treats a null selection the same as an empty one.
              vdSelection sel = cmdSelection(I18n.TXT("@GOFARM_string4").Substring(1), "USER");
              if (sel?.Count > 0)
              {
                List<Teltano.GeoAPI.Featureset> featuresets = ToFeatureset(sel, Convert.ToInt32(_CS.Split(';')[0]));
                EXPORT Export = new EXPORT(secret, Convert.ToInt32(_CS.Split(';')[0]), featuresets, false);
                Export.ShowDialog();
              }
            }
          }
          else
          {
            // An empty or null selection ends the command. The finally block still calls
            // commandEnd.
            vdSelection sel = cmdSelection(I18n.TXT("@GOFARM_string4").Substring(1), "USER");
            if (sel == null || sel.Count == 0)
              return; // Operation canceled by the user.

            List<Teltano.GeoAPI.Featureset> R_Featureset = ToFeatureset(sel, Convert.ToInt32(_CS.Split(';')[0]));
            EXPORT Export = new EXPORT(secret, Convert.ToInt32(_CS.Split(';')[0]), R_Featureset, false);
            Export.ShowDialog();
          }
          #endregion
        }
        catch (Exception ex) // If an exception occurs show a message box.
        {
          MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        finally
        {
          // Runs on every path after commandInit, including early returns and caught exceptions.
          commandEnd(49, true, true, true, true, sender);
        }
    }

    /// <summary>
    /// Groups selected entities into three featuresets tagged with the given EPSG: points, open
    /// polylines as arcs, and closed polylines as polygons. Each feature receives the entity's
    /// XProperties as attributes plus a LAYER attribute. Only non-empty sets are returned, in the
    /// order polygons, arcs, points; an empty selection returns an empty list.
    /// </summary>
    private static List<Featureset> ToFeatureset(vdSelection sel, int EPSG)
    {
      Featureset R_polygons = new Featureset(GeometryType.POLYGON) { EPSG = EPSG };
      Featureset R_arcs = new Featureset(GeometryType.ARC) { EPSG = EPSG };
      Featureset R_points = new Featureset(GeometryType.POINT) { EPSG = EPSG };

      for (int UI_sel = 0; UI_sel < sel.Count; UI_sel++) // navigate through all entities.
      {
        if(sel[UI_sel].GetType().ToString() == "VectorDraw.Professional.vdFigures.vdPoint")
        {
          vdPoint R_point = (sel[UI_sel] as vdPoint);
          Teltano.FieldData.Point R_vdPoint = new Teltano.FieldData.Point(R_point.InsertionPoint.x, R_point.InsertionPoint.y, R_point.InsertionPoint.z);
          List<Teltano.GeoAPI.Attribute> R_Attributes = new List<Teltano.GeoAPI.Attribute>();
          for (int Getxp = 0; Getxp < R_point.XProperties.Count; Getxp++)
            R_Attributes.Add(new Teltano.GeoAPI.Attribute(R_point.XProperties[Getxp].Name, R_point.XProperties[Getxp].PropValue));

          // LAYER is appended after the XProperties, so an XProperty already named LAYER makes the
          // name appear twice.
          R_Attributes.Add(new Teltano.GeoAPI.Attribute("LAYER", R_point.Layer.Name));
          Teltano.GeoAPI.Point R_FT = new Teltano.GeoAPI.Point() { point = R_vdPoint, Attributes = R_Attributes };
          R_points.AddFeature(R_FT);
        }


        if (sel[UI_sel].GetType().ToString() == "VectorDraw.Professional.vdFigures.vdPolyline")
        {
          vdPolyline R_polyline = (sel[UI_sel] as vdPolyline);
          // Only flags exactly equal to OPEN or CLOSE are exported. A polyline with any other flag
          // value matches neither branch and is dropped.
          if (R_polyline.Flag == VectorDraw.Professional.Constants.VdConstPlineFlag.PlFlagOPEN) // Arc
          {
            List<Teltano.FieldData.Point> R_Points = new List<Teltano.FieldData.Point>();
            for (int UI_VertexList = 0; UI_VertexList < R_polyline.VertexList.Count; UI_VertexList++) // go through all vertices from the polyline.
            {
              // The vertex indexer positions 0, 1 and 2 are x, y and z.
              R_Points.Add(new Teltano.FieldData.Point() { X = R_polyline.VertexList[UI_VertexList][0], Y = R_polyline.VertexList[UI_VertexList][1], Z = R_polyline.VertexList[UI_VertexList][2] });
            }
            List<Teltano.GeoAPI.Attribute> R_Attributes = new List<Teltano.GeoAPI.Attribute>();
            for (int Getxp = 0; Getxp < R_polyline.XProperties.Count; Getxp++)
              R_Attributes.Add(new Teltano.GeoAPI.Attribute(R_polyline.XProperties[Getxp].Name, R_polyline.XProperties[Getxp].PropValue));

            R_Attributes.Add(new Teltano.GeoAPI.Attribute("LAYER", R_polyline.Layer.Name));
            Line R_Line = new Line() { Points = R_Points, Attributes = R_Attributes };
            R_arcs.AddFeature(R_Line);
          }

          if (R_polyline.Flag == VectorDraw.Professional.Constants.VdConstPlineFlag.PlFlagCLOSE) // Polygon
          {
            List<Teltano.FieldData.Point> R_Points = new List<Teltano.FieldData.Point>();
            for (int UI_VertexList = 0; UI_VertexList < R_polyline.VertexList.Count; UI_VertexList++) // go through all vertices from the polyline.
            {
              // The outer ring is the vertex list as stored, without repeating the first vertex,
              // unlike the rings built in Ids_Crossing_Polygon.
              R_Points.Add(new Teltano.FieldData.Point() { X = R_polyline.VertexList[UI_VertexList][0], Y = R_polyline.VertexList[UI_VertexList][1], Z = R_polyline.VertexList[UI_VertexList][2] });
            }
            List<Teltano.GeoAPI.Attribute> R_Attributes = new List<Teltano.GeoAPI.Attribute>();
            for (int Getxp = 0; Getxp < R_polyline.XProperties.Count; Getxp++)
              R_Attributes.Add(new Teltano.GeoAPI.Attribute(R_polyline.XProperties[Getxp].Name, R_polyline.XProperties[Getxp].PropValue));

            R_Attributes.Add(new Teltano.GeoAPI.Attribute("LAYER", R_polyline.Layer.Name));
            Teltano.GeoAPI.Polygon R_Polygon = new Teltano.GeoAPI.Polygon() { OuterRing = R_Points, Attributes = R_Attributes };
            R_polygons.AddFeature(R_Polygon);
          }
        }
      }

      List<Featureset> featuresets = new List<Featureset>();
      if (R_polygons.Features.Count > 0) featuresets.Add(R_polygons);
      if (R_arcs.Features.Count > 0) featuresets.Add(R_arcs);
      if (R_points.Features.Count > 0) featuresets.Add(R_points);

      return featuresets;
    }

    /// <summary>
    /// Repeats until the user gives no point or the covered layer has no polygons left. In each
    /// pass it highlights the covered polygons and reads a picked point. AGE_SELECT_COVERED then
    /// chooses the polygon under the point, which is marked deleted, and lines on three layers are
    /// deleted when AGE_COVERED_CONTAINS places them inside the returned covered dots.
    /// </summary>
    private void deleteCoveredButton_Click(object sender, EventArgs e)
    {
      if (!verifyLogin(true)) return;
      buttonHelpLink("deleteCoveredButton");
      commandInit("GODEL", true, true, false, true, sender);
      try
      {
        #region Optimize Scanning

        bool Continue = true;

        VDraw.vdPrimaries.vdLayer BKPLayer;
        Array g = null;

        // criaLayer returns the layer object for LAY_COVERED, which all later steps read and
        // toggle.
        BKPLayer = criaLayer(LAY_COVERED, false, COVERED_COLOR);
        
        while (Continue)
        {
          // The non-deleted items are re-read on every pass, so polygons deleted earlier drop out.
          // The loop ends with a message once none remain.
          g = BKPLayer.GetReferenceObjects().GetNotDeletedItems();
          if (BKPLayer != null && g.Length > 0)
          {
            // The layer is unlocked and shown only while the user picks. It is locked and hidden
            // again after each pick or when the user leaves.
            BKPLayer.Lock = false;
            BKPLayer.On = true;
            for (int k = 0; k < g.Length; k++)
            {
              if (g.GetValue(k).GetType().ToString() == "VectorDraw.Professional.vdFigures.vdPolyline")
              {
                vdPolyline BKPpol = (g.GetValue(k) as vdPolyline);
                // Each covered polygon is sent to the back and highlighted with pen width 4. The
                // cleanup after the loop resets these to false and 0.
                ToBack(doc, BKPpol);
                BKPpol.HighLight = true;
                BKPpol.PenWidth = 4;
              }
            }
            doc.CommandAction.RegenAll();

            gPoint pt = new gPoint();
            doc.Prompt(I18n.TXT("@GOFARM_string19").Substring(1));
            doc.ToolTipText = I18n.TXT("@GOFARM_string19").Substring(1);
            VectorDraw.Actions.StatusCode isOk = doc.ActionUtility.getUserPoint(out pt); // Pede as especificações do ponto inicial para o usuário
            doc.Prompt(I18n.TXT("@GOFARM_string23"));
            doc.ToolTipText = "";

            // A null point is the only exit from picking. The layer is hidden and the loop is
            // broken before any deletion happens.
            if (pt == null) // If the user don't enter with a point, exit
            {
              BKPLayer.Lock = true;
              BKPLayer.On = false;
              doc.CommandAction.RegenAll();
              break;
            }

            Coordinate CoordPt = new Coordinate(pt.x, pt.y);
            List<List<Coordinate>> exMultiPolygon = new List<List<Coordinate>>();
            List<VDraw.vdObjects.vdHandle> HandleBKP = new List<VDraw.vdObjects.vdHandle>();
            List<VDraw.vdPrimaries.vdFigure> vdFigureBKP = new List<VDraw.vdPrimaries.vdFigure>();
            List<Coordinate> CoveredDots = new List<Coordinate>();
            List<Coordinate> R_Poligono = new List<Coordinate>();

            int index = 0;
            // exMultiPolygon and vdFigureBKP are filled in step, so the index returned by
            // AGE_SELECT_COVERED maps straight to vdFigureBKP[index].
            for (int recto = 0; recto < g.Length; recto++) // Go through rectangles
            {
              if (g.GetValue(recto).GetType().ToString() == "VectorDraw.Professional.vdFigures.vdPolyline")
              {
                vdPolyline j = (g.GetValue(recto) as vdPolyline);
                // Deleted polylines and those flagged exactly OPEN are skipped; all others are
                // taken as rings.
                if (j.Deleted || j.Flag == VectorDraw.Professional.Constants.VdConstPlineFlag.PlFlagOPEN) continue;

                R_Poligono = new List<Coordinate>();
                for (int Vertex = 0; Vertex < j.VertexList.Count; Vertex++) // go through rectangle vertex
                {
                  R_Poligono.Add(new Coordinate() { X = j.VertexList[Vertex][0], Y = j.VertexList[Vertex][1] });
                }

                // The same first Coordinate instance is appended again to close the ring.
                if (j.Flag == VectorDraw.Professional.Constants.VdConstPlineFlag.PlFlagCLOSE) R_Poligono.Add(R_Poligono[0]);

                exMultiPolygon.Add(R_Poligono);
                HandleBKP.Add(j.Handle);
                vdFigureBKP.Add(j);
              }
            }

            // Select polygon by point
            (int index, List<Coordinate> CoveredDots) t = AGENGINE.AGE_SELECT_COVERED(exMultiPolygon, CoordPt);
            index = t.index;
            CoveredDots = t.CoveredDots;

            // An index of -1 means no polygon was chosen, so nothing is deleted here. The line
            // removal below still runs with the returned CoveredDots.
            if (index > -1)
            {
              VDraw.vdPrimaries.vdFigure A = doc.ActiveLayOut.Entities.FindFromId(vdFigureBKP[index].Id);
              A.Deleted = true;
            }

            BKPLayer.Lock = true;
            BKPLayer.On = false;

            // Apagar linhas dentro do polígono coberto
            VDraw.vdPrimaries.vdLayer LAY_GUIDELINES_LAYER = criaLayer(LAY_GUIDELINES, false, GUIDELINES_COLOR);
            VDraw.vdPrimaries.vdLayer LAY_CROPLINES_LAYER = criaLayer(LAY_CROPLINES, false, CROPLINES_COLOR);
            VDraw.vdPrimaries.vdLayer LAY_OPTIMIZED_GUIDELINES_LAYER = criaLayer(LAY_OPTIMIZED_GUIDELINES, false, OPTIMIZED_GUIDELINES_COLOR);

            //Merge entities
            VDraw.vdCollections.vdEntities LAY_GUIDELINES_ENT = LAY_GUIDELINES_LAYER.GetReferenceObjects();
            VDraw.vdCollections.vdEntities LAY_CROPLINES_ENT = LAY_CROPLINES_LAYER.GetReferenceObjects();
            VDraw.vdCollections.vdEntities LAY_OPTIMIZED_GUIDELINES_ENT = LAY_OPTIMIZED_GUIDELINES_LAYER.GetReferenceObjects();

            // Collects the non-deleted entities from the guidelines, croplines and optimized
            // guidelines layers, so they can be tested in a single pass.
            VDraw.vdCollections.vdEntities MergeEnt = new VDraw.vdCollections.vdEntities();
            for (int R_Ent = 0; R_Ent < LAY_GUIDELINES_ENT.Count; R_Ent++) { if (!LAY_GUIDELINES_ENT[R_Ent].Deleted) MergeEnt.Add(LAY_GUIDELINES_ENT[R_Ent]); }
            for (int R_Ent = 0; R_Ent < LAY_CROPLINES_ENT.Count; R_Ent++) { if (!LAY_CROPLINES_ENT[R_Ent].Deleted) MergeEnt.Add(LAY_CROPLINES_ENT[R_Ent]); }
            for (int R_Ent = 0; R_Ent < LAY_OPTIMIZED_GUIDELINES_ENT.Count; R_Ent++) { if (!LAY_OPTIMIZED_GUIDELINES_ENT[R_Ent].Deleted) MergeEnt.Add(LAY_OPTIMIZED_GUIDELINES_ENT[R_Ent]); }
            
            if (MergeEnt != null || MergeEnt.Count > 0)
            {
              for (int IDEnt = 0; IDEnt < MergeEnt.Count; IDEnt++)
              {
                // Entities that are not polylines give null from the cast and are skipped.
                vdPolyline R_pol = MergeEnt[IDEnt] as vdPolyline;
                if (R_pol != null)
                {
                  R_Poligono = new List<Coordinate>();
                  for (int UI_Vertice = 0; UI_Vertice < R_pol.VertexList.Count; UI_Vertice++)
                    R_Poligono.Add(new Coordinate() { X = R_pol.VertexList[UI_Vertice][0], Y = R_pol.VertexList[UI_Vertice][1] });
                  // Closed lines are turned into rings the same way as the covered polygons before
                  // the containment test.
                  if (R_pol.Flag == VectorDraw.Professional.Constants.VdConstPlineFlag.PlFlagCLOSE)
                    R_Poligono.Add(R_Poligono[0]);

                  // Removal works by setting Deleted, so the entity stays in its collection but is
                  // skipped by the non-deleted filters used throughout this file.
                  if (AGENGINE.AGE_COVERED_CONTAINS(CoveredDots, R_Poligono))
                    R_pol.Deleted = true;
                }
              }
            }
            doc.CommandAction.RegenAll();
          }
          else
          {
            MessageBox.Show(I18n.TXT("@GOFARM_string48"), I18n.TXT("@GOFARM_string68"), MessageBoxButtons.OK, MessageBoxIcon.Information);
            Continue = false;
          }
        }

        #region Loop de disable em covered

        // After the loop, the remaining covered polygons get their highlight and pen width reset,
        // and the layer is hidden.
        g = BKPLayer.GetReferenceObjects().GetNotDeletedItems();
        if (BKPLayer != null && g.Length > 0)
        {
          BKPLayer.Lock = false;
          for (int k = 0; k < g.Length; k++)
          {
            vdPolyline BKPpol = g.GetValue(k) as vdPolyline;
            if (BKPpol != null)
            {
              BKPpol.HighLight = false;
              BKPpol.PenWidth = 0;
            }
          }
        }
        BKPLayer.On = false;
      }
      #endregion
      #endregion
      catch (Exception ex) // If an exception occurs show a message box.
      {
        MessageBox.Show(ex.ToString(), I18n.TXT("@GOFARM_string69"), MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
      finally
      {
        // Runs on every path after commandInit, including errors.
        commandEnd(43, true, true, true, true, sender);
      }
    }
    #endregion
  }
}
