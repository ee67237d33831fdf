/*
 * Builds the view of one field record (IDS) from an ADAPT data model: its boundary (LIMITES),
 * guidance lines (GUIDANCES), reference-layer flags (FLAGS) and logged operations (OPERACOES). If
 * the item carries a data model, that model and its catalog replace the shared _dataModel and
 * _catalog fields; otherwise the ones left by an earlier call are used. Each field returned by
 * FindSimilarFields is processed in turn, and its results are appended to the same item.
 * Operations are merged by two paths picked by _tipoGS: the GS formats use the logged data's own
 * time scope and work order name, and every other format takes dates from summaries or description
 * text and also counts spatial points. After each field the whole operation list is re-sorted
 * newest first.
 */
using AgGateway.ADAPT.ApplicationDataModel.ADM;
using AgGateway.ADAPT.ApplicationDataModel.Common;
using AgGateway.ADAPT.ApplicationDataModel.Documents;
using AgGateway.ADAPT.ApplicationDataModel.Equipment;
using AgGateway.ADAPT.ApplicationDataModel.Logistics;
using AgGateway.ADAPT.ApplicationDataModel.LoggedData;
using AgGateway.ADAPT.ApplicationDataModel.Products;
using AgGateway.ADAPT.ApplicationDataModel.ReferenceLayers;
using AgGateway.ADAPT.ApplicationDataModel.Shapes;
using System;
using System.Collections.Generic;
using System.Linq;
using Teltano.Utils;

namespace AGInterfaces.Models
{
    internal partial class ADAPT
    {
        /// <summary>
        /// Fills LIMITES, GUIDANCES, FLAGS and OPERACOES on the item and may change the catalog,
        /// because an empty boundary is removed. Lists that already hold values from an earlier
        /// field or call are appended to, not replaced.
        /// </summary>
        internal void ListFieldContents(IDS item)
        {
            // A null item returns before the shared model fields are touched.
            if (null == item) return;

            // With no data model on the item, _dataModel and _catalog keep their previous values,
            // so they must already be set by an earlier call.
            if (item.dataModel != null)
            {
                _dataModel = item.dataModel;
                _catalog = item.dataModel.Catalog;
            }

            // Several similar fields can feed one item. Each pass adds its own guidance lines and
            // operations to the lists the earlier passes built.
            foreach (Field talhao in FindSimilarFields(item))
            {
                if (talhao != null)
                {
                    if (talhao.ActiveBoundaryId != null)
                    {
                        // The boundary is looked up only while LIMITES is unset, so after the
                        // first field sets it, later fields reuse that same boundary.
                        if (item.LIMITES == null)
                            item.LIMITES = _catalog.FieldBoundaries.Find(x => x.Id.ReferenceId == talhao.ActiveBoundaryId);

                        // A boundary counts as empty when its polygon list is null, or when it has
                        // no polygons and no headlands. For example, 0 polygons with 2 headlands
                        // is kept. An empty one is removed from the catalog and unlinked from the
                        // field, so later code never sees it.
                        if (item.LIMITES.SpatialData.Polygons == null || (item.LIMITES.SpatialData.Polygons.Count == 0 && item.LIMITES.Headlands.Count == 0))
                        {
                            _catalog.FieldBoundaries.Remove(item.LIMITES);
                            item.LIMITES = null;
                            talhao.ActiveBoundaryId = null;
                        }
                    }

                    if (talhao.GuidanceGroupIds != null)
                    {
                        // Built fresh for each field, so merging by name and type only happens
                        // among this field's patterns.
                        List<Trajetorias> trajetorias = new List<Trajetorias>();

                        foreach (int ggId in talhao.GuidanceGroupIds)
                        {
                            var gg = _dataModel.Catalog.GuidanceGroups.Find(x => x.Id.ReferenceId == ggId);
                            if (gg != null)
                            {
                                // Each pattern id of the group is resolved against the catalog, so
                                // one group can give several entries.
                                for (int pos = 0; pos < gg.GuidancePatternIds.Count; pos++)
                                {
                                    var gp = _dataModel.Catalog.GuidancePatterns.Find(x => x.Id.ReferenceId == gg.GuidancePatternIds[pos]);
                                    string tipo = gp.GuidancePatternType.ToString();
                                    // Type names are compared as strings. An AbCurve with no
                                    // NumbersOfSwathsLeft is labelled as an adaptive curve. AbLine
                                    // and CenterPivot get their friendly name, and any other type
                                    // keeps its raw enum name.
                                    if (tipo == "AbCurve")
                                    {
                                        if (gp.NumbersOfSwathsLeft == null)
                                            tipo = NomeAmigavel("AdaptiveCurve");
                                        else
                                            tipo = NomeAmigavel(tipo);
                                    }
                                    else if (tipo == "AbLine")
                                        tipo = NomeAmigavel(tipo);
                                    else if (tipo == "CenterPivot")
                                        tipo = NomeAmigavel(tipo);

                                    var novaTraj = new Trajetorias(tipo, gp.Description, gp.Id.ReferenceId, gg);
                                    // Patterns with the same description and display type collapse
                                    // into one entry. For example, two AbLine patterns named
                                    // "North" with ids 5 and 9 give one entry, and id 9 is added
                                    // to its GuidancePatternIds.
                                    var procura = trajetorias.Find(x => x.NOME == gp.Description && x.TIPO == tipo);
                                    if (procura == null)
                                    {
                                        trajetorias.Add(novaTraj);
                                    }
                                    else
                                    {
                                        procura.GuidancePatternIds.Add(gp.Id.ReferenceId);
                                    }
                                }
                            }
                        }

                        // Each field's batch is sorted by type, then name, before it is appended,
                        // but the combined list is not re-sorted afterwards.
                        if (item.GUIDANCES == null)
                            item.GUIDANCES = trajetorias.OrderBy(x => x.TIPO).ThenBy(x => x.NOME).ToList();
                        else
                            item.GUIDANCES.AddRange(trajetorias.OrderBy(x => x.TIPO).ThenBy(x => x.NOME).ToList());
                    }

                    // Flags are collected only while item.FLAGS is still null. After the first
                    // field assigns the list, even an empty one, later fields add nothing.
                    List<Flags> flags = new List<Flags>();
                    if (_dataModel.ReferenceLayers != null)
                    {
                        if (item.FLAGS == null)
                        {
                            // Layers are chosen by the item's TALHAO_ID, not by the current
                            // field's id, and are grouped by the value of their third context
                            // item. Each group becomes one Flags entry named by that value.
                            foreach (var FlagGrupo in _dataModel.ReferenceLayers?.Where(x => x.FieldIds != null && x.FieldIds.Contains(item.TALHAO_ID)).GroupBy(x => x.ContextItems[2].Value).ToList())
                            {
                                List<ShapeReferenceLayer> FlagsGrupo = new List<ShapeReferenceLayer>();
                                foreach (ShapeReferenceLayer camada in FlagGrupo)
                                {
                                    FlagsGrupo.Add(camada);
                                }
                                flags.Add(new Flags(FlagGrupo.Key, FlagsGrupo));
                            }
                        }
                        if (item.FLAGS == null)
                            item.FLAGS = flags.OrderBy(x => x.NOME).ToList();
                        else
                            item.FLAGS.AddRange(flags.OrderBy(x => x.NOME).ToList());
                    }

                    // Holds the merged operations for this field only, before they join
                    // item.OPERACOES.
                    List<OperacaoCampo> operacoes = new List<OperacaoCampo>();
                    // These GS display formats take the date from the logged data itself, and the
                    // name from its first work item's first work order.
                    if (_tipoGS == PluginFormat.GS4_4600 || _tipoGS == PluginFormat.GS3_2630 || _tipoGS == PluginFormat.GS2_1800 || _tipoGS == PluginFormat.GS2_2600 || _tipoGS == PluginFormat.GS2_CommandCenter)
                    {
                        string OP_NOME = "", OP_TIPO = "", OP_PRODUTO;
                        foreach (LoggedData loggedData in _dataModel.Documents.LoggedData.Where(x => x.FieldId == talhao.Id.ReferenceId))
                        {
                            // The second time scope gives the date. A null TimeStamp1 leaves
                            // DateTime's default value, which is then converted to local time.
                            TimeScope dataop = loggedData.TimeScopes[1];
                            DateTime dttm = new DateTime();
                            if (dataop.TimeStamp1 != null)
                            {
                                dttm = (DateTime)dataop.TimeStamp1;
                            }
                            dttm = dttm.ToLocalTime();
                            var wiID = loggedData.WorkItemIds[0];
                            // First throws when no work item or work order matches, so each logged
                            // data here needs at least one linked work item and work order.
                            WorkItem wi = _dataModel.Documents.WorkItems.First(x => x.Id.ReferenceId == wiID);
                            var wordID = wi.WorkOrderIds[0];
                            WorkOrder wo = _dataModel.Documents.WorkOrders.First(x => x.Id.ReferenceId == wordID);
                            // When the catalog description is "Gen4", the name is left empty, and
                            // operations are then matched by their friendly type name instead.
                            if (_dataModel.Catalog.Description != "Gen4")
                            {
                                OP_NOME = wo.Description;
                            }
                            else
                            {
                                OP_NOME = "";
                            }
                            foreach (OperationData op in loggedData.OperationData)
                            {
                                OP_PRODUTO = "";
                                OP_TIPO = op.OperationType.ToString();
                                //ignora pois não tem atividades
                                if (OP_TIPO == "Unknown" && loggedData.OperationData.Where(x => x.OperationType != OperationTypeEnum.Unknown && x.OperationType != OperationTypeEnum.Tillage && x.OperationType != OperationTypeEnum.CropProtection).Count() > 0)
                                    continue;

                                Product produto = null;
                                // Only the first product id names the operation.
                                if (op.ProductIds != null && op.ProductIds.Count > 0)
                                {
                                    produto = _dataModel.Catalog.Products.Where(x => x.Id.ReferenceId == op.ProductIds[0]).First();

                                    // A mix is named by joining the non-empty descriptions of its
                                    // ingredients. For ingredients "A", "" and "B", the text
                                    // builds to "A + B + ", and the trailing separator is then cut
                                    // to give "A + B".
                                    if (produto.ProductType == ProductTypeEnum.Mix)
                                    {
                                        string prodNameMix = string.Empty;
                                        foreach (var prodComponent in ((MixProduct)produto).ProductComponents)
                                        {
                                            var IngredienteProd = _catalog.Products.FirstOrDefault(x => x.Id.ReferenceId == prodComponent.IngredientId);
                                            if (!string.IsNullOrEmpty(IngredienteProd.Description))
                                            {
                                                prodNameMix += IngredienteProd.Description + " + ";
                                            }
                                        }
                                        if (prodNameMix.EndsWith(" + "))
                                        {
                                            prodNameMix = prodNameMix.Substring(0, prodNameMix.Length - 3);
                                        }
                                        OP_PRODUTO = prodNameMix;
                                    }
                                    else if (produto.ProductType != ProductTypeEnum.CropVariety)
                                    { 
                                        OP_PRODUTO = produto.Description;
                                    }
                                    else //Nome da cultura invés da variedade
                                    {
                                        CropVarietyProduct variedade = (CropVarietyProduct)produto;
                                        // For a crop variety the crop's name is shown. When no
                                        // crop matches, OP_PRODUTO becomes null.
                                        OP_PRODUTO = _dataModel.Catalog.Crops.FirstOrDefault(x => x.Id.ReferenceId == variedade.CropId)?.Name;
                                    }
                                }
                                OperacaoCampo op1 = null;
                                // Dates match by ToShortDateString, so two records on the same
                                // local calendar day merge whatever their time. The product must
                                // also match only when this operation has one.
                                if (OP_NOME == "TaskName" || OP_NOME == "")
                                {
                                    if (produto != null)
                                    {
                                        op1 = operacoes.Find(x => x.OPERACAO == NomeAmigavel(OP_TIPO) && x.NOME_OPERACAO == NomeAmigavel(OP_TIPO) && x.DATA.ToShortDateString() == dttm.ToShortDateString() && x.PRODUTO == OP_PRODUTO);
                                    }
                                    else
                                    {
                                        op1 = operacoes.Find(x => x.OPERACAO == NomeAmigavel(OP_TIPO) && x.NOME_OPERACAO == NomeAmigavel(OP_TIPO) && x.DATA.ToShortDateString() == dttm.ToShortDateString());
                                    }
                                }
                                else if (produto != null)
                                {
                                    op1 = operacoes.Find(x => x.OPERACAO == NomeAmigavel(OP_TIPO) && x.NOME_OPERACAO == OP_NOME && x.DATA.ToShortDateString() == dttm.ToShortDateString() && x.PRODUTO == OP_PRODUTO);
                                }
                                else
                                {
                                    op1 = operacoes.Find(x => x.OPERACAO == NomeAmigavel(OP_TIPO) && x.NOME_OPERACAO == OP_NOME && x.DATA.ToShortDateString() == dttm.ToShortDateString());
                                }

                                // A new entry starts with this logged data, this operation and a
                                // point count of -1, because this path does not count points.
                                if (op1 == null)
                                {
                                    if (produto != null)
                                    {
                                        operacoes.Add(new OperacaoCampo(
                                            NomeAmigavel(OP_TIPO),
                                            OP_NOME,
                                            OP_PRODUTO,
                                            new List<int?> { produto.Id.ReferenceId },
                                            dttm,
                                            new List<LoggedData> { loggedData },
                                            new List<OperationData> { op },
                                            -1)
                                            );
                                    }
                                    else
                                    {
                                        operacoes.Add(new OperacaoCampo(
                                                NomeAmigavel(OP_TIPO),
                                                OP_NOME,
                                                OP_PRODUTO,
                                                null,
                                                dttm,
                                                new List<LoggedData> { loggedData },
                                                new List<OperationData> { op },
                                                -1)
                                                );
                                    }
                                }
                                else if (op1.LOGS.Find(x => x.Id.ReferenceId == loggedData.Id.ReferenceId) != null)
                                {
                                    op1.LOPDATAS.Add(op);
                                }
                                else
                                {
                                    op1.LOPDATAS.Add(op);
                                    // Product ids are collected only when the entry already has a
                                    // product list and this operation has a product. An entry
                                    // created without a product never gains one.
                                    if (op1.PRODUTO_ID != null && produto != null)
                                    {
                                        if (produto.Id?.ReferenceId != null)
                                        {
                                            if (!op1.PRODUTO_ID.Contains(produto.Id.ReferenceId))
                                            {
                                                op1.PRODUTO_ID.Add(produto.Id.ReferenceId);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // OP_NOME is declared outside the loop. For a format without a naming
                        // branch below, it keeps the value set by the previous logged data, or ""
                        // at first.
                        string OP_NOME = "", OP_TIPO = "", OP_PRODUTO;
                        // Shared across all logged data of this field, so a coincident operation
                        // counted once in one logged data is skipped in any other.
                        List<int> pontosProcessados = new List<int>();
                        foreach (LoggedData loggedData in _dataModel.Documents.LoggedData.Where(x => x.FieldId == talhao.Id.ReferenceId))
                        {
                            var LD = loggedData.Description;
                            // A running total for this logged data. The count stored on a new
                            // entry is the total up to and including the current operation.
                            var idPontos = 0;

                            DateTime dttm = new DateTime();
                            // The date comes from the summary linked by SummaryId when one exists.
                            List<Summary> resumos = _dataModel.Documents.Summaries.Where(x => x.Id.ReferenceId == loggedData.SummaryId).ToList();
                            if (resumos.Count > 0)
                            {
                                TimeScope dataop = new TimeScope();
                                // Apart from CNH, the time scope is picked by count. With none,
                                // the default date is kept. With one, that scope is used, and with
                                // more, the second one. A null TimeScopes list matches none of
                                // these tests and leaves an empty scope.
                                if (_tipoGS != PluginFormat.CNH)
                                {
                                    if (resumos[0].TimeScopes?.Count == 0)
                                        dataop.TimeStamp1 = dttm;
                                    else if (resumos[0].TimeScopes?.Count == 1)
                                        dataop = resumos[0].TimeScopes[0];
                                    else if (resumos[0].TimeScopes?.Count > 1)
                                        dataop = resumos[0].TimeScopes[1];
                                }
                                else
                                {
                                    dataop = resumos[0].TimeScopes[0];
                                }
                                if (dataop.TimeStamp1 != null)
                                {
                                    dttm = (DateTime)dataop.TimeStamp1;
                                    dttm = dttm.ToLocalTime();
                                }
                            }
                            else
                            {
                                // With no summary, a date is read from the description when it has
                                // at least 17 characters and a "/" at index 2. For
                                // "12/05/24-10:30:00", the dash becomes a space, and the reorder
                                // gives "24/05/12 10:30:00". A failed TryParse leaves DateTime's
                                // default value.
                                if (LD.Length >= 17 && LD.IndexOf("/") == 2)
                                {
                                    LD = LD.Replace("-", " ");
                                    LD = LD.Substring(6, 2) + LD.Substring(2, 4) + LD.Substring(0, 2) + LD.Substring(8);

                                    if (DateTime.TryParse(LD, out dttm))
                                        dttm = dttm.ToLocalTime();
                                }
                            }

                            //FieldView pega o nome da operação como registro
                            if (_tipoGS == PluginFormat.ISOXML)
                            {
                                // ISOXML names the operation after the logged data description.
                                // CNH uses the linked work record's description, converted with
                                // ToUTF8.
                                OP_NOME = loggedData.Description;
                            }
                            else if (_tipoGS == PluginFormat.CNH)
                            {
                                OP_NOME = _dataModel.Documents.WorkRecords.FirstOrDefault(x => x.Id.ReferenceId == loggedData.WorkRecordId).Description;
                                OP_NOME = OP_NOME.ToUTF8();
                            }
                            else if (_tipoGS == PluginFormat.FieldView)
                            {
                                // FieldView takes the description of the first work item operation
                                // in the whole document, so every logged data gets the same name.
                                OP_NOME = _dataModel.Documents.WorkItemOperations?.ElementAt(0).Description;
                            }

                            //Passa por cada operação do loggeddata
                            foreach (OperationData op in loggedData.OperationData)
                            {
                                // An operation with coincident partners is counted only if its id
                                // has not been recorded yet. Its partners' ids are then recorded
                                // so they are skipped. For example, op 10 with partner 11 and 300
                                // records adds 300, and op 11 is then skipped.
                                if (op.CoincidentOperationDataIds.Count > 0)
                                {
                                    if (!pontosProcessados.Contains(op.Id.ReferenceId))
                                    {
                                        idPontos += op.SpatialRecordCount;
                                        pontosProcessados.AddRange(op.CoincidentOperationDataIds);
                                    }
                                }
                                else
                                {
                                    // An operation without partners is always counted, and its own
                                    // id is recorded.
                                    idPontos += op.SpatialRecordCount;
                                    pontosProcessados.Add(op.Id.ReferenceId);
                                }


                                OP_PRODUTO = "";
                                OP_TIPO = op.OperationType.ToString();

                                // Operations with a null ProductIds list still add to the point
                                // count but create and merge nothing.
                                if (op.ProductIds != null)
                                {
                                    Product produto = null;
                                    if (op.ProductIds.Count > 0)
                                    {
                                        produto = _dataModel.Catalog.Products.Where(x => x.Id.ReferenceId == op.ProductIds[0]).First();

                                        if (produto.ProductType == ProductTypeEnum.Mix)
                                        {
                                            string prodNameMix = string.Empty;
                                            foreach (var prodComponent in ((MixProduct)produto).ProductComponents)
                                            {
                                                var IngredienteProd = _catalog.Products.FirstOrDefault(x => x.Id.ReferenceId == prodComponent.IngredientId);
                                                if (!string.IsNullOrEmpty(IngredienteProd.Description))
                                                {
                                                    prodNameMix += IngredienteProd.Description + " + ";
                                                }
                                            }
                                            if (prodNameMix.EndsWith(" + "))
                                            {
                                                prodNameMix = prodNameMix.Substring(0, prodNameMix.Length - 3);
                                            }
                                            OP_PRODUTO = prodNameMix;
                                        }
                                        else if (produto.ProductType != ProductTypeEnum.CropVariety)
                                        {
                                            OP_PRODUTO = produto.Description;
                                        }
                                        else //Nome da cultura invés da variedade
                                        {
                                            CropVarietyProduct variedade = (CropVarietyProduct)produto;
                                            OP_PRODUTO = _dataModel.Catalog.Crops.FirstOrDefault(x => x.Id.ReferenceId == variedade.CropId)?.Name;
                                        }
                                    }

                                    OperacaoCampo op1 = null;
                                    // ISOXML and CNH merge operations of the same type and name,
                                    // whatever their dates. Other formats need the same type and
                                    // exactly the same date and time.
                                    if (_tipoGS == PluginFormat.ISOXML || _tipoGS == PluginFormat.CNH)
                                    {
                                        op1 = operacoes.Find(x => x.OPERACAO == NomeAmigavel(OP_TIPO) && x.NOME_OPERACAO == OP_NOME);
                                    }
                                    else
                                    {
                                        op1 = operacoes.Find(x => x.OPERACAO == NomeAmigavel(OP_TIPO) && x.DATA == dttm);
                                    }

                                    if (op1 == null)
                                    {
                                        // Still on the default date, a new entry tries the first
                                        // spatial record of the first operation for its timestamp.
                                        // Any exception is ignored, and the default date stays.
                                        if (dttm == new DateTime())
                                        {
                                            try
                                            {
                                                var wilogdata = loggedData.OperationData.FirstOrDefault().GetSpatialRecords.Invoke().FirstOrDefault().Timestamp;
                                                dttm = wilogdata.ToLocalTime();
                                            }
                                            catch { }
                                        }

                                        if (produto != null)
                                        {
                                            // Only FieldView and CNH store the running point count
                                            // on a new entry; the others store -1.
                                            if (_tipoGS == PluginFormat.FieldView || _tipoGS == PluginFormat.CNH)
                                            {
                                                operacoes.Add(new OperacaoCampo(
                                                NomeAmigavel(OP_TIPO),
                                                OP_NOME,
                                                OP_PRODUTO,
                                                new List<int?> { produto.Id.ReferenceId },
                                                dttm,
                                                new List<LoggedData> { loggedData },
                                                new List<OperationData> { op },
                                                idPontos)
                                                );
                                            }
                                            else
                                            {
                                                operacoes.Add(new OperacaoCampo(
                                                NomeAmigavel(OP_TIPO),
                                                OP_NOME,
                                                OP_PRODUTO,
                                                new List<int?> { produto.Id.ReferenceId },
                                                dttm,
                                                new List<LoggedData> { loggedData },
                                                new List<OperationData> { op },
                                                -1)
                                                );
                                            }
                                        }
                                        else
                                        {
                                            if (_tipoGS == PluginFormat.FieldView || _tipoGS == PluginFormat.CNH)
                                            {
                                                operacoes.Add(new OperacaoCampo(
                                                        NomeAmigavel(OP_TIPO),
                                                        OP_NOME,
                                                        OP_PRODUTO,
                                                        null,
                                                        dttm,
                                                        new List<LoggedData> { loggedData },
                                                        new List<OperationData> { op },
                                                        idPontos)
                                                        );
                                            }
                                            else
                                            {
                                                operacoes.Add(new OperacaoCampo(
                                                        NomeAmigavel(OP_TIPO),
                                                        OP_NOME,
                                                        OP_PRODUTO,
                                                        null,
                                                        dttm,
                                                        new List<LoggedData> { loggedData },
                                                        new List<OperationData> { op },
                                                        -1)
                                                        );
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // The operation is always added to the matched entry.
                                        // Product ids and, for ISOXML, points are added only when
                                        // this logged data is not yet among the entry's logs.
                                        op1.LOPDATAS.Add(op);
                                        if (op1.LOGS.Find(x => x.Id.ReferenceId == loggedData.Id.ReferenceId) == null)
                                        {
                                            //Adiciona novamente o idPontos já que a operação é a mesma
                                            if (op1.PRODUTO_ID != null && produto != null)
                                            {
                                                if (produto.Id?.ReferenceId != null)
                                                {
                                                    if (!op1.PRODUTO_ID.Contains(produto.Id.ReferenceId))
                                                    {
                                                        op1.PRODUTO_ID.Add(produto.Id.ReferenceId);
                                                    }
                                                }
                                            }
                                            if (_tipoGS == PluginFormat.ISOXML)
                                            {
                                                // The whole running total of this logged data is
                                                // added to the entry's points.
                                                op1.PONTOS += idPontos;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Each field's operations are sorted newest first, then by NOME_TELA, and
                    // appended to the item's list.
                    if (item.OPERACOES == null)
                        item.OPERACOES = operacoes.OrderByDescending(x => x.DATA).ThenBy(x => x.NOME_TELA).ToList();
                    else
                        item.OPERACOES.AddRange(operacoes.OrderByDescending(x => x.DATA).ThenBy(x => x.NOME_TELA).ToList());

                    // The full list is sorted again, so operations from several fields end up in
                    // one date order.
                    item.OPERACOES = item.OPERACOES.OrderByDescending(x => x.DATA).ThenBy(x => x.NOME_TELA).ToList();
                }
            }
        }
    }
}
