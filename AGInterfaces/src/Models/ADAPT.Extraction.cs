/*
 * Turns one selected item of an ADAPT application data model into a Featureset of geometry, and
 * fills gaps in the grower, farm and field links of logged data and catalog fields. ExtraiDados
 * checks the license, records the client, farm and field names, and swaps in the item's data model
 * and catalog when one is given. It then picks an extractor by matching the item text against
 * operations, the boundary label, guidances or flags. ExtraiBoundaries gathers boundary and
 * headland rings with type codes and validates the coordinate system from the first point. The
 * CreateMissing methods attach shared "NoName" placeholders wherever a link is absent.
 */
using AgGateway.ADAPT.ApplicationDataModel.ADM;
using AgGateway.ADAPT.ApplicationDataModel.Common;
using AgGateway.ADAPT.ApplicationDataModel.Documents;
using AgGateway.ADAPT.ApplicationDataModel.FieldBoundaries;
using AgGateway.ADAPT.ApplicationDataModel.Logistics;
using AgGateway.ADAPT.ApplicationDataModel.LoggedData;
using AgGateway.ADAPT.ApplicationDataModel.Representations;
using AgGateway.ADAPT.ApplicationDataModel.Shapes;
using System;
using System.Collections.Generic;
using System.Linq;
using Teltano.GeoAPI;
using AGK_Translation_Loader;

namespace AGInterfaces.Models
{
    internal partial class ADAPT
    {
        /// <summary>
        /// Returns the catalog fields whose description equals the item's field name and whose farm
        /// description and grower name both match the item's farm and client names; the list is
        /// empty when nothing matches.
        /// </summary>
        private List<Field> FindSimilarFields(IDS item)
        {
            var similar = new List<Field>();

            var fieldName = item.TALHAO_NOME;
            var farmName = item.FAZENDA_NOME;
            var growerName = item.CLIENTE_NOME;

            // Filtering by field description first means farm and grower lookups run only for
            // candidates. For example, two fields named T1 under different farms give one result,
            // the one whose farm and grower names match.
            foreach (var fl in _dataModel.Catalog.Fields.Where(x => x.Description == fieldName))
            {
                var farm = fl.FarmId.Value.GetFarm(_catalog);
                var grower = farm.GrowerId.Value.GetGrower(_catalog);

                if (farm.Description == farmName && grower.Name == growerName)
                {
                    similar.Add(fl);
                }
            }
            return similar;

        }

        /// <summary>
        /// Makes every logged data entry carry grower, farm and field ids. Grower is resolved first
        /// because the farm placeholder lookup keys on the grower's ReferenceId, and the field
        /// lookup keys on both. Placeholders are reused: two logs with no ids give one NoName
        /// grower, farm and field, created on the first pass and found on the second.
        /// </summary>
        private void CreateMissingCFFInLoggedData()
        {
            var modifiedLogData = new List<LoggedData>();

            foreach (var log in _dataModel.Documents.LoggedData)
            {
                #region GROWER

                Grower grower = null;
                if (log.GrowerId == null)
                {
                    // Look for existing NoName grower
                    grower = _catalog.Growers.Find(x => x.Name == "NoName");

                    if (grower == null)
                    {
                        // If not found, creates one
                        grower = new Grower()
                        {
                            Name = "NoName",
                        };
                        // A newly created placeholder gets a fresh UUID as a unique id next to its
                        // reference id.
                        var id = new UniqueId()
                        {
                            Id = Guid.NewGuid().ToString(),
                            IdType = IdTypeEnum.UUID,
                        };
                        grower.Id.UniqueIds.Add(id);
                        // Adding the grower to the catalog lets later iterations find it by name
                        // instead of creating another.
                        _catalog.Growers.Add(grower);
                    }

                    // Link to new NoName grower
                    log.GrowerId = grower.Id.ReferenceId;
                }
                else
                {
                    // If grower exists, link to it
                    grower = _catalog.Growers.Find(x => x.Id.ReferenceId == log.GrowerId);
                }

                #endregion GROWER

                #region FARM

                Farm farm = null;
                if (log.FarmId == null)
                {
                    // Look for existing NoName farm, for this grower
                    farm = _catalog.Farms.Find(x => x.Description == "NoName" && x.GrowerId == grower.Id.ReferenceId);
                    if (farm == null)
                    {
                        // If not found, creates one
                        farm = new Farm()
                        {
                            Description = "NoName",
                            GrowerId = grower.Id.ReferenceId,
                        };
                        var id = new UniqueId()
                        {
                            Id = Guid.NewGuid().ToString(),
                            IdType = IdTypeEnum.UUID,
                        };
                        farm.Id.UniqueIds.Add(id);
                        _catalog.Farms.Add(farm);
                    }

                    farm.GrowerId = grower.Id.ReferenceId;

                    // Link to new NoName farm
                    log.FarmId = farm.Id.ReferenceId;
                }
                else
                {
                    // If farm exists, link to it
                    farm = _catalog.Farms.Find(x => x.Id.ReferenceId == log.FarmId);

                    // An existing farm keeps any grower it already has; only an empty link is
                    // filled from this log's grower.
                    if (farm.GrowerId == null)
                    {
                        farm.GrowerId = grower.Id.ReferenceId;
                    }
                }

                #endregion FARM

                #region FIELD

                Field fl = null;
                if (log.FieldId == null)
                {
                    // Look for existing NoName field, for this grower and farm
                    fl = _catalog.Fields.Find(x => x.Description == "NoName"
                                                && x.FarmId == farm.Id.ReferenceId
                                                && x.GrowerId == grower.Id.ReferenceId);
                    if (fl == null)
                    {
                        // If not found, creates one
                        fl = new Field()
                        {
                            Description = "NoName",
                            FarmId = log.FarmId,
                            GrowerId = log.GrowerId,
                        };
                        var id = new UniqueId()
                        {
                            Id = Guid.NewGuid().ToString(),
                            IdType = IdTypeEnum.UUID,
                        };
                        fl.Id.UniqueIds.Add(id);
                        _catalog.Fields.Add(fl);
                    }
                    // The field found by the lookup already matches these ids; the assignments
                    // restate the link for both the found and the created field.
                    fl.GrowerId = grower.Id.ReferenceId;
                    fl.FarmId = farm.Id.ReferenceId;

                    // Link to new NoName field
                    log.FieldId = fl.Id.ReferenceId;
                }
                else
                {
                    // If field exists, link to it
                    fl = _catalog.Fields.Find(x => x.Id.ReferenceId == log.FieldId);
                    // An existing field keeps any grower and farm links it has; only unset ones
                    // are filled from this log.
                    if (fl.GrowerId == null)
                    {
                        fl.GrowerId = grower.Id.ReferenceId;
                    }
                    if (fl.FarmId == null)
                    {
                        fl.FarmId = farm.Id.ReferenceId;
                    }
                }

                #endregion FIELD

                modifiedLogData.Add(log);
            }

            // The same log objects were changed in place; the rebuilt list holds them in their
            // original order.
            _dataModel.Documents.LoggedData = modifiedLogData.AsEnumerable();
        }

        /// <summary>
        /// Fills missing grower and farm links on catalog fields, reusing the same NoName
        /// placeholders as the logged data pass. Only fields lacking a farm or a grower are
        /// visited, and no fields are created. The grower region does not consult the field's farm,
        /// so a field with a farm but no grower is linked to the NoName grower.
        /// </summary>
        private void CreateMissingCFInFieldsData()
        {
            foreach (var field in _dataModel.Catalog.Fields.Where(x => x.FarmId == null || x.GrowerId == null))
            {
                #region GROWER

                Grower grower = null;
                if (field.GrowerId == null)
                {
                    // Look for existing NoName grower
                    grower = _catalog.Growers.Find(x => x.Name == "NoName");

                    if (grower == null)
                    {
                        // If not found, creates one
                        grower = new Grower()
                        {
                            Name = "NoName",
                        };
                        var id = new UniqueId()
                        {
                            Id = Guid.NewGuid().ToString(),
                            IdType = IdTypeEnum.UUID,
                        };
                        grower.Id.UniqueIds.Add(id);
                        _catalog.Growers.Add(grower);
                    }

                    // Link to new NoName grower
                    field.GrowerId = grower.Id.ReferenceId;
                }
                else
                {
                    // If grower exists, link to it
                    grower = _catalog.Growers.Find(x => x.Id.ReferenceId == field.GrowerId);
                }

                #endregion GROWER

                #region FARM

                Farm farm = null;
                if (field.FarmId == null)
                {
                    // Look for existing NoName farm, for this grower
                    farm = _catalog.Farms.Find(x => x.Description == "NoName" && x.GrowerId == grower.Id.ReferenceId);
                    if (farm == null)
                    {
                        // If not found, creates one
                        farm = new Farm()
                        {
                            Description = "NoName",
                            GrowerId = grower.Id.ReferenceId,
                        };
                        var id = new UniqueId()
                        {
                            Id = Guid.NewGuid().ToString(),
                            IdType = IdTypeEnum.UUID,
                        };
                        farm.Id.UniqueIds.Add(id);
                        _catalog.Farms.Add(farm);
                    }

                    farm.GrowerId = grower.Id.ReferenceId;

                    // Link to new NoName farm
                    field.FarmId = farm.Id.ReferenceId;
                }
                else
                {
                    // If farm exists, link to it
                    farm = _catalog.Farms.Find(x => x.Id.ReferenceId == field.FarmId);

                    // A farm already linked to another grower keeps that link.
                    if (farm.GrowerId == null)
                    {
                        farm.GrowerId = grower.Id.ReferenceId;
                    }
                }

                #endregion FARM
            }
        }

        /// <summary>
        /// Returns a success flag with the Featureset for the item named by the screen text. Null
        /// content returns false with an empty polygon Featureset. Matching runs in a fixed order,
        /// and the first branch that finds its object returns.
        /// </summary>
        internal (bool, Featureset) ExtraiDados(IDS fieldContent, string item)
        {
            // The license check runs before any other work and throws the license provider's
            // exception when not authorized.
            if (!Licensing.authorized)
            {
                throw Teltano.Licensing.LicenseProvider.exception;
            }

            var feat = new Featureset(GeometryType.POLYGON);

            var retorno = false;
            if (fieldContent is null)
            {
                return (retorno, feat);
            }

            CLIENTE = fieldContent.CLIENTE_NOME;
            FAZENDA = fieldContent.FAZENDA_NOME;
            TALHAO = fieldContent.TALHAO_NOME;

            // Without a data model in the content, the model and catalog from an earlier call stay
            // in use.
            if (fieldContent.dataModel != null)
            {
                _dataModel = fieldContent.dataModel;
                _catalog = fieldContent.dataModel.Catalog;
            }

            var itemWithoutPoints = item;
            // Drops a point count suffix before matching operations. For "Op A - (120 pts)" the
            // last "(" is at index 7, so Substring(0, 4) keeps "Op A", discarding the three
            // characters before the parenthesis. The text needs at least three characters before
            // that "(" or Substring throws.
            if (item.Contains("pts)"))
            {
                var pos = item.LastIndexOf("(");
                itemWithoutPoints = item.Substring(0, pos - 3);
            }

            var op = fieldContent.OPERACOES.Find(x => x.NOME_TELA == itemWithoutPoints);
            if (op != null)
            {
                // ISOXML and Any both use the ISOXML extractor; every other plugin format uses the
                // JD extractor.
                if (_tipoGS == PluginFormat.ISOXML || _tipoGS == PluginFormat.Any)
                {
                    (retorno, feat) = ExtraiDadosOperacaoISOXML(op);
                }
                else
                {
                    (retorno, feat) = ExtraiDadosOperacaoJD(op);
                }

                GC.Collect();
                return (retorno, feat);
            }

            // The boundary item must equal the localized boundary label exactly.
            if (item == I18n.TXT("@Adapt_obj_Boundary"))
            {
                (retorno, feat) = ExtraiBoundaries(fieldContent);
                GC.Collect();
                return (retorno, feat);
            }

            // The single "|" evaluates all four Contains calls, with the same result as "||".
            // Guidances are matched on the full item text, without point stripping; when none
            // matches, control falls through to the flags check.
            if (item.Contains(I18n.TXT("@Adapt_obj_AdaptiveCurve")) | item.Contains(I18n.TXT("@Adapt_obj_AbCurve")) | item.Contains(I18n.TXT("@Adapt_obj_AbLine")) | item.Contains(I18n.TXT("@Adapt_obj_Pivot")))
            {
                var gd = fieldContent.GUIDANCES.Find(x => x.NOME_TELA == item);
                if (gd != null)
                {
                    (retorno, feat) = ExtraiGuidances(gd);
                    GC.Collect();
                    return (retorno, feat);
                }
            }

            // Flag items start with the localized flags label in parentheses, and are matched on
            // the full item text.
            if (item.StartsWith("(" + I18n.TXT("@Adapt_obj_Flags") + ")"))
            {
                var gd = fieldContent.FLAGS.Find(x => x.NOME_TELA == item);
                if (gd != null)
                {
                    (retorno, feat) = ExtraiFlags(gd);
                    GC.Collect();
                    return (retorno, feat);
                }
            }

            // No branch matched: false with the empty polygon Featureset.
            return (retorno, feat);
        }

        /// <summary>
        /// Collects every exterior and interior ring of the field boundary and of driven headlands
        /// as LINHAS with a type code and label. At least one ring is needed for a true result; the
        /// coordinate system is checked only against the first point of the first ring.
        /// </summary>
        private (bool, Featureset) ExtraiBoundaries(IDS fieldContent)
        {
            var feat = new Featureset(GeometryType.POLYGON);
            var retorno = false;
            var extracted = new List<LINHAS>();
            var item = fieldContent.LIMITES;

            foreach (var pol in item.SpatialData.Polygons)
            {
                // The label comes from the polygon's first context item, else the boundary
                // description, else the localized default. When context items exist but the first
                // value is empty, the description is not consulted and the default stays.
                var tipo = I18n.TXT("@Adapt_obj_BoundaryExt");

                if (pol.ContextItems?.Count > 0)
                {
                    if ((!string.IsNullOrEmpty(pol.ContextItems[0].Value)))
                    {
                        tipo = pol.ContextItems[0].Value;
                    }
                }
                else if (!string.IsNullOrEmpty(item.Description))
                {
                    tipo = item.Description;
                }

                if (pol.ExteriorRing != null)
                {
                    // A first point with X or Y equal to zero stops the whole polygon loop,
                    // skipping this polygon's interior rings and all later polygons; headlands are
                    // still read. Null points make the comparison false, so the ring is kept.
                    if (pol.ExteriorRing.Points?[0].X == 0)
                    {
                        break;
                    }
                    if (pol.ExteriorRing.Points?[0].Y == 0)
                    {
                        break;
                    }
                    // The upper-cased label picks the code: text containing CABE or HEAD gives HBI
                    // when it also contains INT, else HBE; otherwise INT gives BIN-P and anything
                    // else BEX. For example "Headland Interior" becomes HBI and "Boundary Ext"
                    // becomes BEX.
                    var sTipo = "BEX";
                    if (tipo.ToUpper().Contains("CABE") || tipo.ToUpper().Contains("HEAD"))
                    {
                        if (tipo.ToUpper().Contains("INT"))
                        {
                            sTipo = "HBI";
                        }
                        else
                        {
                            sTipo = "HBE";
                        }
                    }
                    else
                    {
                        if (tipo.ToUpper().Contains("INT"))
                        {
                            sTipo = "BIN-P";
                        }
                        else
                        {
                            sTipo = "BEX";
                        }
                    }

                    extracted.Add(new LINHAS(pol.ExteriorRing.Points, sTipo, tipo));
                }

                if (pol.InteriorRings != null)
                {
                    for (var i = 0; i < pol.InteriorRings.Count; i++)
                    {
                        // Interior ring attributes are matched by index. With three rings and two
                        // attributes, the third ring keeps the localized default label and the NP
                        // code.
                        var passavel = "NP";
                        var boundary = pol.InteriorRings[i];
                        tipo = I18n.TXT("@Adapt_obj_BoundaryInt");
                        if (item.InteriorBoundaryAttributes.Count >= i + 1)
                        {
                            if (!string.IsNullOrEmpty(item.InteriorBoundaryAttributes[i].Description))
                            {
                                tipo = item.InteriorBoundaryAttributes[i].Description;
                            }
                            if (item.InteriorBoundaryAttributes[i].IsPassable)
                            {
                                passavel = "P";
                            }
                        }

                        // Unlike the exterior check, a zero coordinate here skips only this ring
                        // and goes on to the next.
                        if (boundary.Points?[0].X == 0)
                        {
                            continue;
                        }

                        if (boundary.Points?[0].Y == 0)
                        {
                            continue;
                        }
                        // Yields "BIN-P" for passable rings and "BIN-NP" otherwise.
                        extracted.Add(new LINHAS(boundary.Points, "BIN-" + passavel, tipo));
                    }
                }
            }

            if (item.Headlands != null)
            {
                foreach (var headland in item.Headlands)
                {
                    // Headlands are selected by runtime type name, so only driven headlands
                    // contribute. Their exterior rings are always coded HBE and interior rings
                    // HBI, with interior labels taken by index from the field boundary's interior
                    // attributes; no zero-coordinate check is made here.
                    if (headland.GetType().Name == "DrivenHeadland")
                    {
                        var drivenHeadland = (DrivenHeadland)headland;
                        if (drivenHeadland.SpatialData != null)
                        {
                            foreach (var pol in drivenHeadland.SpatialData.Polygons)
                            {
                                var tipo = I18n.TXT("@Adapt_obj_HeadlandExt");
                                if (pol.ContextItems?.Count > 0)
                                {
                                    if ((!string.IsNullOrEmpty(pol.ContextItems[0].Value)))
                                    {
                                        tipo = pol.ContextItems[0].Value;
                                    }
                                }
                                else if (!string.IsNullOrEmpty(item.Description))
                                {
                                    tipo = item.Description;
                                }

                                extracted.Add(new LINHAS(pol.ExteriorRing.Points, "HBE", tipo));

                                if (pol.InteriorRings != null)
                                {
                                    for (var i = 0; i < pol.InteriorRings.Count; i++)
                                    {
                                        var boundary = pol.InteriorRings[i];
                                        tipo = I18n.TXT("@Adapt_obj_HeadlandInt");
                                        if (item.InteriorBoundaryAttributes.Count >= i + 1)
                                        {
                                            if (!string.IsNullOrEmpty(item.InteriorBoundaryAttributes[i].Description))
                                            {
                                                tipo = item.InteriorBoundaryAttributes[i].Description;
                                            }
                                        }

                                        extracted.Add(new LINHAS(boundary.Points, "HBI", tipo));
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // No extracted ring means false and an empty polygon featureset.
            if (extracted.Count > 0)
            {
                // CS_CHECK receives latitude before longitude plus the current EPSG code; the
                // returned code is stored even when the check fails, so it carries over to later
                // calls.
                var (check, epsg) = IMPORT.CS_CHECK(extracted[0].PONTOS[0].Y,
                                                    extracted[0].PONTOS[0].X,
                                                    EPSG_OUT);
                EPSG_OUT = epsg;

                if (!check)
                {
                    return (false, feat);
                }

                feat.EPSG = EPSG_OUT;

                // ToFeatureset builds a new Featureset from all rings with the client, farm and
                // field names and the checked EPSG code, replacing the empty one.
                feat = ToFeatureset(extracted, CLIENTE, FAZENDA, TALHAO, default, feat.GeometryType, default, EPSG_OUT);
                retorno = true;
            }

            return (retorno, feat);
        }
    }
}
