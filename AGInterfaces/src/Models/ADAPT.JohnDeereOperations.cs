/*
 * Reads one field operation's logged data and turns it into a point featureset, returning a
 * success flag with it. It first names the machine from the catalog and takes an implement width,
 * following the first equipment configuration through its two connectors to device element
 * configurations, device elements and device models. Each task then gets two passes over its
 * spatial records. The first pass checks the coordinate system on one point and sets EPSG_OUT. The
 * second pass builds one SpatialValue per kept record, with machine, signal, coordinate, channel,
 * width and status attributes, and updates the shared counters _qtPontosImportados,
 * _qtPtsInvalidos and _qtPontosIgnorados. Points from all tasks are then grouped by product, and
 * only the group named by operacao.PRODUTO goes to ToFeatureset.
 */
using AgGateway.ADAPT.ApplicationDataModel.Common;
using AgGateway.ADAPT.ApplicationDataModel.Equipment;
using AgGateway.ADAPT.ApplicationDataModel.LoggedData;
using AgGateway.ADAPT.ApplicationDataModel.Products;
using AgGateway.ADAPT.ApplicationDataModel.Representations;
using AgGateway.ADAPT.Representation.RepresentationSystem.ExtensionMethods;
using AgGateway.ADAPT.Representation.UnitSystem.ExtensionMethods;
using System;
using System.Collections.Generic;
using System.Linq;
using Teltano.FieldData;
using Teltano.GeoAPI;
using Teltano.Utils;
using Point = AgGateway.ADAPT.ApplicationDataModel.Shapes.Point;

namespace AGInterfaces.Models
{
    partial class ADAPT
    {
        /// <summary>
        /// The flag depends only on whether _qtPontosImportados is positive at the end. That
        /// counter is a field, read as it stands and not zeroed here, so counts from earlier calls
        /// add to it.
        /// </summary>
        private ValueTuple<bool, Featureset> ExtraiDadosOperacaoJD(OperacaoCampo operacao)
        {

            // retorno begins as an empty PolyPoint featureset. It is returned unchanged when the
            // coordinate check fails or when no point group matches the operation's product.
            Featureset retorno = new Featureset(Teltano.GeoAPI.GeometryType.PolyPoint);

            bool bRet = false;
            // This metre unit is the single target for every width conversion in the method,
            // always passed through ToInternalUom before ConvertToUnit.
            AgGateway.ADAPT.ApplicationDataModel.Common.UnitOfMeasure targetUOM = new AgGateway.ADAPT.ApplicationDataModel.Common.UnitOfMeasure
            {
                Code = "m",
                Dimension = AgGateway.ADAPT.ApplicationDataModel.Common.UnitOfMeasureDimensionEnum.Length,
                IsReferenceForDimension = false,
                Offset = 0.0,
                Scale = 0.0
            };

            // valores collects the points of every task, and a new array is built from it with
            // Concat at the end of each task.
            SpatialValue[] valores = new SpatialValue[0];
            // idx counts records across the whole second pass of all tasks, and thinning depends
            // on it.
            int idx = 0;
            // dImpWidth is the implement width in metres. It takes the catalog width, then the
            // width from the sections, then the running maximum of the widths logged per point,
            // and finally it is stored in _impWidth.
            double dImpWidth = 0D;
            // operacao.LOGS must hold at least one entry. Only the first one supplies the
            // equipment configuration, and only that one is released at the end.
            var LOG = operacao.LOGS[0];
            string sMachineDesc = string.Empty;
            string sImplemDesc = string.Empty;
            double? hookElev = 0;

            // Each lookup below keeps only the first catalog entry whose ReferenceId matches and
            // gives up quietly when none is found. Both names and the width then keep their
            // defaults.
            if (LOG.EquipmentConfigurationGroup != null &&
                LOG.EquipmentConfigurationGroup.EquipmentConfigurations != null &&
                LOG.EquipmentConfigurationGroup.EquipmentConfigurations.Count > 0)
            {
                var cfg = LOG.EquipmentConfigurationGroup.EquipmentConfigurations[0];
                // The element reached through Connector1Id can be the machine or something else.
                // Which name it fills depends on its DeviceElementType.
                int connectorTr = cfg.Connector1Id;
                var connector_machine = _dataModel.Catalog.Connectors.Where(x => x.Id.ReferenceId == connectorTr).ToList();
                if (connector_machine.Count > 0)
                {
                    // The connector points to a device element configuration, and that
                    // configuration points to the device element that carries the description and
                    // serial number.
                    var element_configs = _dataModel.Catalog.DeviceElementConfigurations.Where(x => x.Id.ReferenceId == connector_machine[0].DeviceElementConfigurationId).ToList();
                    if (element_configs.Count > 0)
                    {
                        var elementos = _dataModel.Catalog.DeviceElements.Where(x => x.Id.ReferenceId == element_configs[0].DeviceElementId).ToList();
                        if (elementos.Count > 0)
                        {
                            var equip = elementos[0];
                            if (equip.DeviceElementType == DeviceElementTypeEnum.Machine)
                            {
                                // Description takes priority over SerialNumber. If both are null,
                                // sMachineDesc stays empty, and the model fallback below then
                                // applies.
                                if (equip.Description != null)
                                {
                                    sMachineDesc = equip.Description;
                                }
                                else if (equip.SerialNumber != null)
                                {
                                    sMachineDesc = equip.SerialNumber;
                                }

                                // A description that is empty or the generic "autopropelido" is
                                // replaced by the device model's description when the model has
                                // one.
                                if (string.IsNullOrEmpty(sMachineDesc) || sMachineDesc.ToLowerInvariant() == "autopropelido")
                                {
                                    // The model is matched by the element's DeviceModelId. When
                                    // the model's description is empty, the current name, possibly
                                    // empty or "autopropelido", is kept.
                                    var modelos = _dataModel.Catalog.DeviceModels.Where(x => x.Id.ReferenceId == equip.DeviceModelId).ToList();
                                    if (modelos.Count > 0)
                                    {
                                        var modelo = modelos[0];
                                        if (!string.IsNullOrEmpty(modelo.Description))
                                        {
                                            sMachineDesc = modelo.Description;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // A first-connector element that is not a Machine is treated as
                                // the implement, and its name can later be replaced by the
                                // second-connector lookup.
                                if (equip.Description != null)
                                {
                                    sImplemDesc = equip.Description;
                                }
                                else
                                {
                                    // SerialNumber may itself be null, which leaves sImplemDesc
                                    // null.
                                    sImplemDesc = equip.SerialNumber;
                                }
                            }
                        }
                    }
                }

                // 9999 is used as the lookup id when there is no second connector. In that case no
                // implement is found unless a connector actually carries that id.
                int intCConnector2Id = cfg.Connector2Id != null ? Convert.ToInt32(cfg.Connector2Id) : 9999;
                // The second connector is followed to the implement configuration, which supplies
                // both the width and the implement name.
                var connector_implement = _dataModel.Catalog.Connectors.Where(x => x.Id.ReferenceId == intCConnector2Id).ToList();
                if (connector_implement.Count > 0)
                {
                    var element_configs = _dataModel.Catalog.DeviceElementConfigurations.Where(x => x.Id.ReferenceId == connector_implement[0].DeviceElementConfigurationId).ToList();
                    if (element_configs.Count > 0)
                    {
                        // The explicit cast requires the configuration found here to be an
                        // ImplementConfiguration.
                        ImplementConfiguration implConfig = (ImplementConfiguration)element_configs[0];
                        if (implConfig != null && implConfig.Width != null)
                        {
                            // For a row-width representation, the physical width is used instead.
                            // If the physical width is missing, dImpWidth stays at 0.
                            if (implConfig.Width.Representation.Code != "vrRowWidth")
                            {
                                // ConvertToUnit turns the stored width into metres, so a width
                                // stored as 30 ft comes out as about 9.144.
                                dImpWidth = implConfig.Width.Value.ConvertToUnit(targetUOM.ToInternalUom());
                            }
                            else if (implConfig != null && implConfig.PhysicalWidth != null)
                            {
                                dImpWidth = implConfig.PhysicalWidth.Value.ConvertToUnit(targetUOM.ToInternalUom());
                            }
                        }
                        // The implement name found here replaces any name already set through the
                        // first connector.
                        var elementos = _dataModel.Catalog.DeviceElements.Where(x => x.Id.ReferenceId == element_configs[0].DeviceElementId).ToList();
                        if (elementos.Count > 0)
                        {
                            var equip = elementos[0];
                            if (equip.Description != null)
                            {
                                sImplemDesc = equip.Description;
                            }
                            else
                            {
                                sImplemDesc = equip.SerialNumber;
                            }

                            // The model's description is used only when both the element's
                            // description and serial number gave null or an empty string.
                            if (string.IsNullOrEmpty(sImplemDesc))
                            {
                                var modelos = _dataModel.Catalog.DeviceModels.Where(x => x.Id.ReferenceId == equip.DeviceModelId).ToList();
                                if (modelos.Count > 0)
                                {
                                    sImplemDesc = modelos[0].Description;
                                }
                            }
                        }
                    }
                }
            }

            // The catalog description is the last fallback when no machine name could be found.
            if (string.IsNullOrEmpty(sMachineDesc))
            {
                // This can still leave sMachineDesc null or empty when the catalog has no
                // description.
                sMachineDesc = _dataModel.Catalog.Description;
            }

            // This first pass over each task's records only finds the first point with non-zero
            // latitude and longitude, checks its coordinate system and stores EPSG_OUT, then
            // breaks. One invalid check aborts the whole import with false. If reading the records
            // throws, the whole task is counted as invalid and skipped.
            foreach (OperationData task in operacao.LOPDATAS)
            {
                // This try covers the whole first pass. Any exception, including geometry that is
                // not a Point, skips the entire task and counts a single invalid point, however
                // many records the task holds.
                try
                {
                    foreach (SpatialRecord pdata in task.GetSpatialRecords())
                    {
                        if (pdata != null)
                        {
                            // Geometry is cast to the ADAPT Point, where Y is latitude and X is
                            // longitude.
                            double fLat = ((Point)pdata.Geometry).Y;
                            double fLon = ((Point)pdata.Geometry).X;
                            // Both coordinates must be non-zero, so records at the origin or on
                            // the equator or prime meridian are passed over until one qualifies.
                            // If none does, no check runs and the task still goes on to its second
                            // pass.
                            if (fLat != 0 && fLon != 0)
                            {
                                // CS_CHECK gets the current EPSG_OUT and returns a validity flag
                                // and an EPSG code. That code is stored even when invalid, and it
                                // carries over to later tasks and to ToFeatureset.
                                var csCheck = IMPORT.CS_CHECK(fLat, fLon, EPSG_OUT);
                                bool csValido = csCheck.Item1;
                                EPSG_OUT = csCheck.Item2;
                                if (!csValido)
                                {
                                    // Counters already changed by earlier tasks are left as they
                                    // are, and the empty featureset is returned.
                                    return new ValueTuple<bool, Featureset>(false, retorno);
                                }
                                retorno.EPSG = EPSG_OUT;
                                // The break leaves only the record loop, so the task continues to
                                // product resolution and the second pass.
                                break;
                            }
                        }
                    }
                }
                catch
                {
                    _qtPtsInvalidos++;
                    continue;
                }

                // products keeps names in the order they are first seen, without duplicates. In
                // attribute mode its first entry becomes the product of every point in this task.
                List<string> products = new List<string>();
                List<SpatialValue> valoresTask = new List<SpatialValue>();
                // valoresTaskDisp holds the Off points set aside when WORKSTATUS is false. It is
                // used only if the task ends up with no working points.
                List<SpatialValue> valoresTaskDisp = new List<SpatialValue>();
                // implWidth is a snapshot of dImpWidth taken before ProcessImplementSections
                // overwrites it. It already includes the running maximum from earlier tasks.
                double implWidth = dImpWidth;

                // ProcessImplementSections overwrites dImpWidth through its out parameter. The
                // width saved just above is put back whenever it was positive, so a width found in
                // the equipment catalog takes priority over the one from the sections.
                List<DeviceElementUse> operationSections = ProcessImplementSections(task, _catalog, out dImpWidth);
                // GetMetersBySection maps each section to the working data channels it logs. The
                // second pass reads each record's value through these channels.
                var implBySection = GetMetersBySection(operationSections);

                // Example: a catalog width of 12 m and a section width of 9 m bring dImpWidth back
                // to 12. A catalog width of 0 leaves the section's 9 in place.
                if (dImpWidth != implWidth && implWidth > 0.0)
                {
                    dImpWidth = implWidth;
                }

                if (task.ProductIds != null)
                {
                    foreach (int prod in task.ProductIds)
                    {
                        // Products are looked up in _catalog, not in _dataModel.Catalog. An id
                        // with no matching product is skipped without a name.
                        var product = _catalog.Products.FirstOrDefault(x => x.Id.ReferenceId == prod);
                        if (product != null)
                        {
                            if (product.ProductType == AgGateway.ADAPT.ApplicationDataModel.Products.ProductTypeEnum.Mix)
                            {
                                string fullDesc = string.Empty;
                                // A mix is named by joining its ingredients' descriptions with " +
                                // ", for example "A + B", and the trailing separator is trimmed
                                // off.
                                foreach (var item in ((MixProduct)product).ProductComponents)
                                {
                                    var ingred = _catalog.Products.FirstOrDefault(x => x.Id.ReferenceId == item.IngredientId);
                                    // Ingredients with an empty description are left out of the
                                    // joined name. If none has a description, the empty string is
                                    // added as a product name.
                                    if (!string.IsNullOrEmpty(ingred.Description))
                                    {
                                        fullDesc += ingred.Description + " + ";
                                    }
                                }
                                if (fullDesc.EndsWith(" + "))
                                {
                                    fullDesc = fullDesc.Substring(0, fullDesc.Length - 3);
                                }
                                if (!products.Contains(fullDesc))
                                {
                                    products.Add(fullDesc);
                                }
                            }
                            else
                            {
                                // Products that are neither a mix nor a variety are named by their
                                // own description, duplicates ignored.
                                if (product.ProductType != AgGateway.ADAPT.ApplicationDataModel.Products.ProductTypeEnum.Variety)
                                {
                                    if (!products.Contains(product.Description))
                                    {
                                        products.Add(product.Description);
                                    }
                                }
                                else
                                {
                                    // A variety is named by its crop's Name from _catalog.Crops,
                                    // so two varieties of the same crop add that name only once.
                                    AgGateway.ADAPT.ApplicationDataModel.Products.CropVarietyProduct variedade = (AgGateway.ADAPT.ApplicationDataModel.Products.CropVarietyProduct)product;
                                    var variedadeCatalogo = _catalog.Crops.FirstOrDefault(x => x.Id.ReferenceId == variedade.CropId);
                                    if (!products.Contains(variedadeCatalogo.Name))
                                    {
                                        products.Add(variedadeCatalogo.Name);
                                    }
                                }
                            }
                        }
                    }
                }

                // The outer try catches failures while enumerating the records, and the inner try
                // catches failures in a single record. After an enumeration failure, points
                // already gathered for the task are still added below.
                try
                {
                    // A record that fails is counted as invalid, and the rest of the task is still
                    // read.
                    foreach (SpatialRecord pdata in task.GetSpatialRecords())
                    try
                    {
                        // idx grows before both the thinning test and the zero-coordinate test, so
                        // skipped and invalid records still move the thinning pattern forward.
                        ++idx;
                        //pula os dados de acordo com o percentual definido
                        if (_percent != 100)
                        {
                            // Thinning keeps a point only when idx % _fator is exactly 1; a
                            // remainder of 0 or above 1 skips it. With _fator = 4, only points 1,
                            // 5, 9 and so on are kept. A fractional _fator can leave remainders
                            // between 0 and 1 that are also kept. Since idx is never reset between
                            // tasks, the pattern carries over from one task to the next.
                            double mod = idx % _fator;
                            if (mod == 0 || mod > 1)
                            {
                                continue;
                            }
                        }
                        // The point is counted here, before its coordinates are checked, and the
                        // count is taken back below when a coordinate is zero.
                        _qtPontosImportados++;

                        List<MeterValue> atts = new List<MeterValue>();
                        List<string> attsDesc = new List<string>();

                        double fLat = ((Point)pdata.Geometry).Y;
                        double fLon = ((Point)pdata.Geometry).X;
                        // Points with a zero latitude or longitude are undone from the imported
                        // count and skipped.
                        if (fLat == 0 || fLon == 0)
                        {
                            _qtPontosImportados--;
                            continue;
                        }

                        // Z is nullable, so elevation can be null and is passed on as null.
                        double? elevation = ((Point)pdata.Geometry).Z;

                        //Se for RA, para importar direitinho, só precisa da elevação do hook
                        if (task.OperationType == AgGateway.ADAPT.ApplicationDataModel.Common.OperationTypeEnum.DataCollection || task.OperationType == AgGateway.ADAPT.ApplicationDataModel.Common.OperationTypeEnum.Transport)
                        {
                            // For DataCollection and Transport operations, elevation is taken
                            // relative to hookElev. Because hookElev is 0 here, the value is
                            // unchanged.
                            elevation = elevation - hookElev;
                        }

                        // Timestamps are converted to the local time zone of the computer running
                        // the import.
                        DateTime timeStamp = pdata.Timestamp.ToLocalTime();
                        // A missing SignalType gives an empty string. Otherwise the inner value of
                        // the representation is used.
                        string signalType = pdata.SignalType != null ? pdata.SignalType.Value.Value : "";
                        //Cortado se for muito longo
                        if (signalType.Length > 13)
                        {
                            // Substring(13) drops the first 13 characters and keeps the rest, so a
                            // 20-character signal name becomes its last 7 characters.
                            signalType = signalType.Substring(13);
                        }

                        // Without attributes, each point is tagged with the operation's own
                        // product and has no filtering or status handling.
                        if (ckbAtts)
                        {
                            // Machine and signal type
                            MeterValue att_machine = atts.Find(x => x.key == IMPORT.MACHINE_ATT);
                            // atts is created fresh for each point, so these Find calls find
                            // nothing. The entries are therefore added in a fixed order: machine,
                            // signal, latitude, longitude, elevation, then channel values.
                            if (att_machine == null)
                            {
                                att_machine = new MeterValue() { key = IMPORT.MACHINE_ATT, value = sMachineDesc };
                                atts.Add(att_machine);
                            }
                            MeterValue att_signal = atts.Find(x => x.key == IMPORT.SIGNAL_ATT);
                            if (att_signal == null)
                            {
                                att_signal = new MeterValue() { key = IMPORT.SIGNAL_ATT, value = signalType };
                                atts.Add(att_signal);
                            }
                            //Latitude e Longitude no lugar corretor
                            MeterValue att_lat = atts.Find(x => x.key == "Latitude");
                            if (att_lat == null)
                            {
                                // The invariant culture writes coordinates with a dot as decimal
                                // separator, whatever the system locale.
                                att_lat = new MeterValue() { key = "Latitude", value = fLat.ToString(_invariantCulture) };
                                atts.Add(att_lat);
                            }

                            MeterValue att_lon = atts.Find(x => x.key == "Longitude");
                            if (att_lon == null)
                            {
                                att_lon = new MeterValue() { key = "Longitude", value = fLon.ToString(_invariantCulture) };
                                atts.Add(att_lon);
                            }

                            MeterValue att_elevacao = atts.Find(x => x.key == IMPORT.ELEVATION_ATT);
                            if (att_elevacao == null)
                            {
                                // A point with no Z value gets an empty elevation value.
                                att_elevacao = new MeterValue() { key = IMPORT.ELEVATION_ATT, value = elevation.HasValue ? elevation.Value.ToString(_invariantCulture) : "" };
                                atts.Add(att_elevacao);
                            }

                            // Every channel of every section is tried against the record. A
                            // channel with no value in this record adds nothing.
                            foreach (var section in implBySection.Keys)
                            {
                                var channels = implBySection[section];
                                foreach (var channel in channels)
                                {
                                    MeterValue objMeterValue;
                                    RepresentationValue objMeterRepr = pdata.GetMeterValue(channel);
                                    if (objMeterRepr != null)
                                    {
                                        objMeterValue = new MeterValue();
                                        // The key starts as the channel's representation code.
                                        // Rate channels and the task controller status are renamed
                                        // further down.
                                        objMeterValue.key = channel.Representation.Code;

                                        // For DataCollection and Transport operations, only the
                                        // two status channels are kept; every other channel is
                                        // dropped. All other operation types keep every channel.
                                        if (task.OperationType != AgGateway.ADAPT.ApplicationDataModel.Common.OperationTypeEnum.DataCollection && task.OperationType != AgGateway.ADAPT.ApplicationDataModel.Common.OperationTypeEnum.Transport ||
                                            (objMeterValue.key == "dtRecordingStatus" || objMeterValue.key == "dtTaskControllerStatus"))
                                        {
                                            // For an enumerated channel, the value starts as the
                                            // domain id and the unit as the representation code.
                                            // The value is then swapped for the member name when
                                            // the representation defines one.
                                            if (channel is AgGateway.ADAPT.ApplicationDataModel.LoggedData.EnumeratedWorkingData)
                                            {
                                                var objEnumMeterRepr = objMeterRepr as AgGateway.ADAPT.ApplicationDataModel.Representations.EnumeratedValue;

                                                objMeterValue.value = objEnumMeterRepr != null ? objEnumMeterRepr.Value.Value.ToString(_invariantCulture) : "";
                                                objMeterValue.unit = objEnumMeterRepr != null ? objEnumMeterRepr.Value.Code.ToString(_invariantCulture) : "";
                                                // The member is matched by comparing its DomainId to
                                                // the value string. With no match, enumValue is
                                                // empty and the raw value is kept.
                                                string enumValue = objEnumMeterRepr.Representation.ToInternalRepresentation()?.EnumerationMembers.FirstOrDefault(x => x.DomainId == objMeterValue.value)?.Name ?? "";
                                                if (!string.IsNullOrEmpty(enumValue))
                                                {
                                                    objMeterValue.value = enumValue;
                                                }
                                                // Task controller status is folded into
                                                // dtRecordingStatus so that later code only has to
                                                // look at one key. Anything other than
                                                // dtiTaskStatusOff counts as On, with unit codes
                                                // 5003 for On and 5004 for Off.
                                                if (objMeterValue.key == "dtTaskControllerStatus")
                                                {
                                                    objMeterValue.key = "dtRecordingStatus";
                                                    if (objMeterValue.value == "dtiTaskStatusOff")
                                                    {
                                                        objMeterValue.value = "Off";
                                                        objMeterValue.unit = "5004";
                                                    }
                                                    else
                                                    {
                                                        objMeterValue.value = "On";
                                                        objMeterValue.unit = "5003";
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                var objNumMeterRepr = objMeterRepr as AgGateway.ADAPT.ApplicationDataModel.Representations.NumericRepresentationValue;
                                                // When the representation has no Value, both value
                                                // and unit come out null rather than empty.
                                                objMeterValue.value = objNumMeterRepr != null ? objNumMeterRepr.Value?.Value.ToString(_invariantCulture) : "";
                                                objMeterValue.unit = objNumMeterRepr != null ? objNumMeterRepr.Value?.UnitOfMeasure.Code?.ToString(_invariantCulture) : "";
                                                // Only these keys get unit normalisation. Actual
                                                // rates become RATEACTUAL_ATT, target and set-point
                                                // rates become RATETARGET_ATT, and productivity,
                                                // yield and speed keep their own codes as keys.
                                                if (objMeterValue.key == "vrAppRateMassActual" || objMeterValue.key == "vrAppRateMassTarget" ||
                                                    objMeterValue.key == "vrAppRateVolumeActual" || objMeterValue.key == "vrAppRateVolumeTarget" || objMeterValue.key == "vrAppRateVolumeSetPoint" ||
                                                    objMeterValue.key == "vrSeedRateMassActual" || objMeterValue.key == "vrSeedRateMassTarget" ||
                                                    objMeterValue.key == "vrSeedRateSeedsActual" || objMeterValue.key == "vrSeedRateSeedsTarget" || objMeterValue.key == "vrSeedRateSeedsSetPoint" ||
                                                    objMeterValue.key == "vrAreaProductivity" || objMeterValue.key == "vrMassProductivity" || objMeterValue.key == "vrYieldWetMassFlow" ||
                                                    objMeterValue.key == "vrYieldMassPerArea" || objMeterValue.key == "vrYieldWetMassPerArea" || objMeterValue.key == "vrYieldWetMass" ||
                                                    objMeterValue.key == "vrYieldRawMassCanePerArea" || objMeterValue.key == "vrYieldRawMassCane" ||
                                                    objMeterValue.key == "vrWheelSpeed" || objMeterValue.key == "vrVehicleSpeed" || objMeterValue.key == "vrGPSSpeed")
                                                {
                                                    if (objMeterValue.key == "vrAppRateMassActual" || objMeterValue.key == "vrAppRateVolumeActual" || objMeterValue.key == "vrSeedRateMassActual" || objMeterValue.key == "vrSeedRateSeedsActual")
                                                    {
                                                        objMeterValue.key = IMPORT.RATEACTUAL_ATT;
                                                    }
                                                    else if (objMeterValue.key == "vrAppRateMassTarget" || objMeterValue.key == "vrAppRateVolumeTarget" || objMeterValue.key == "vrAppRateVolumeSetPoint" ||
                                                        objMeterValue.key == "vrSeedRateMassTarget" || objMeterValue.key == "vrSeedRateSeedsTarget" || objMeterValue.key == "vrSeedRateSeedsSetPoint")
                                                    {
                                                        objMeterValue.key = IMPORT.RATETARGET_ATT;
                                                    }

                                                    // UnitNameFromAdapt maps the ADAPT unit code to the
                                                    // name TeltanoMath uses. toUnit starts equal to it,
                                                    // so a unit not listed below is converted to itself.
                                                    string uomCode = TeltanoMath.UnitNameFromAdapt(objNumMeterRepr.Value?.UnitOfMeasure?.Code);
                                                    string toUnit = uomCode;
                                                    // Each branch maps a family of units to one metric
                                                    // target. For example lb/ac goes to kg/ha, mi/h to
                                                    // km/h, ac to ha and m3 to l.
                                                    if (uomCode == "mm3/m2" || uomCode == "cm3/m2" || uomCode == "l/m2" || uomCode == "ml/ha")
                                                    {
                                                        toUnit = "l/ha";
                                                    }
                                                    else if (uomCode == "mm3" || uomCode == "cm3" || uomCode == "m3")
                                                    {
                                                        toUnit = "l";
                                                    }
                                                    else if (uomCode == "mg/m2" || uomCode == "g/m2" || uomCode == "g/ha" || uomCode == "mg/ha" ||
                                                        uomCode == "lb/ac" || uomCode == "lb/ha")
                                                    {
                                                        toUnit = "kg/ha";
                                                    }
                                                    else if (uomCode == "mg" || uomCode == "g" || uomCode == "lb")
                                                    {
                                                        toUnit = "kg";
                                                    }
                                                    else if (uomCode == "lb/hr")
                                                    {
                                                        toUnit = "kg/hr";
                                                    }
                                                    else if (uomCode == "mg/s" || uomCode == "mg/sec" || uomCode == "g/s" || uomCode == "g/sec" ||
                                                        uomCode == "lb/s" || uomCode == "lb/sec")
                                                    {
                                                        toUnit = "kg/s";
                                                    }
                                                    else if (uomCode == "ac/h" || uomCode == "ac/hr")
                                                    {
                                                        toUnit = "ha/hr";
                                                    }
                                                    else if (uomCode == "seeds/ac")
                                                    {
                                                        toUnit = "seeds/ha";
                                                    }
                                                    else if (uomCode == "ac")
                                                    {
                                                        toUnit = "ha";
                                                    }
                                                    else if (uomCode == "m/s" || uomCode == "m/sec" || uomCode == "meters per second" ||
                                                        uomCode == "mi/h" || uomCode == "mi/hr")
                                                    {
                                                        toUnit = "km/h";
                                                    }
                                                    // A value of exactly "0" is not converted, but its
                                                    // unit is still relabelled to the target unit, so
                                                    // every value under a given key shares one unit.
                                                    if (objMeterValue.value != "0")
                                                    {
                                                        // ConvertUnit takes and returns strings. The
                                                        // converted value and the target unit replace the
                                                        // logged ones together.
                                                        string val = TeltanoMath.ConvertUnit(objMeterValue.value, uomCode, toUnit, null);
                                                        objMeterValue.value = val;
                                                        objMeterValue.unit = toUnit;
                                                    }
                                                    else
                                                    {
                                                        objMeterValue.unit = toUnit;
                                                    }
                                                }
                                                else if (objMeterValue.key == "0046" || objMeterValue.key == "vrWorkingWidthActual")
                                                {
                                                    // Key "0046" is handled the same way as
                                                    // vrWorkingWidthActual: the logged value is
                                                    // converted to metres, and the key itself is left
                                                    // unchanged.
                                                    double implMeters = objNumMeterRepr.Value.ConvertToUnit(targetUOM.ToInternalUom());
                                                    objMeterValue.unit = "m";
                                                    // dImpWidth only ever grows to the largest working
                                                    // width logged. A later, smaller width never lowers
                                                    // it, and the value written is the running maximum,
                                                    // not this point's own reading.
                                                    if (dImpWidth < implMeters)
                                                    {
                                                        dImpWidth = implMeters;
                                                    }

                                                    // When both the logged width and every earlier width
                                                    // are 0, the value stays as the unconverted logged
                                                    // string, with the unit already set to "m".
                                                    if (dImpWidth > 0)
                                                    {
                                                        objMeterValue.value = dImpWidth.ToString(_invariantCulture);
                                                    }
                                                }
                                                else
                                                {
                                                    // Other numeric channels keep their key and value,
                                                    // and only the unit code is mapped to its name.
                                                    objMeterValue.unit = TeltanoMath.UnitNameFromAdapt(objMeterValue.unit);
                                                }
                                            }
                                            // Attributes are kept unique by key across all
                                            // sections, so a key reported by several sections
                                            // appears once per point.
                                            int posTemp = atts.FindIndex(x => x.key == objMeterValue.key);
                                            if (posTemp == -1)
                                            {
                                                atts.Add(objMeterValue);
                                                attsDesc.Add(objMeterValue.key);
                                            }
                                            else
                                            {
                                                var objMeterValueTemp = atts[posTemp];
                                                // When two sections report the same key, the first
                                                // value is kept. The exception is a recording status
                                                // of "On" (5003), which replaces an earlier "Off"
                                                // (5004), so a point counts as working if any
                                                // section was working.
                                                if (objMeterValue.unit == "5003" && objMeterValueTemp.unit == "5004")
                                                {
                                                    //Se for lugar coincidente, regrava o valor, para que o valor da atividade aplicada prevaleça
                                                    atts[posTemp] = objMeterValue;
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            // vrWidth uses dImpWidth as it stands after this point's channels.
                            // Points read earlier may therefore carry a smaller width than later
                            // ones.
                            if (dImpWidth > 0)
                            {
                                // Implement width
                                MeterValue att_width = atts.Find(x => x.key == "vrWidth");
                                if (att_width == null)
                                {
                                    att_width = new MeterValue() { key = "vrWidth", value = dImpWidth.ToString(_invariantCulture), unit = "m" };
                                    atts.Add(att_width);
                                }
                            }

                            // A point with no status channel is treated as recording (5003). This
                            // means it is never dropped by the work-status filter below.
                            var objRxStatus = atts.Find(x => x.key == "dtRecordingStatus");
                            if (objRxStatus == null)
                            {
                                objRxStatus = new MeterValue();
                                objRxStatus.key = "dtRecordingStatus";
                                objRxStatus.unit = "5003";
                                atts.Add(objRxStatus);
                            }

                            string prodId = "";
                            if (products.Count > 0)
                            {
                                // In attribute mode, a task with no resolved products gives its
                                // points an empty product id. Those points then fall outside the
                                // group picked at the end unless operacao.PRODUTO is empty too.
                                prodId = products[0];
                            }

                            bool blIgnoreFlag = false;
                            // When WORKSTATUS is false, points recorded with status Off are
                            // counted as ignored and held aside instead of dropped. If a task has
                            // no working points at all, its Off points are used instead and added
                            // back into the imported count.
                            if (!WORKSTATUS)
                            {
                                var objAux = atts.Find(x => x.key == "dtRecordingStatus");
                                // This check always finds an entry, because a default one was
                                // added above. Only an explicit Off (5004) marks the point as
                                // ignored.
                                if (objAux != null && objAux.unit == "5004")
                                {
                                    _qtPontosImportados--;
                                    _qtPontosIgnorados++;
                                    blIgnoreFlag = true;
                                }
                            }
                            var pto = new SpatialValue()
                            {
                                productId = prodId,
                                latitude = fLat,
                                longitude = fLon,
                                elevation = elevation,
                                atts = atts,
                                timeStamp = timeStamp
                            };

                            // Working points and ignored points go into separate lists, so the
                            // choice after the loop can take one list whole.
                            if (!blIgnoreFlag)
                            {
                                lock (valoresTask)
                                {
                                    valoresTask.Add(pto);
                                }
                            }
                            else
                            {
                                lock (valoresTaskDisp)
                                {
                                    valoresTaskDisp.Add(pto);
                                }
                            }
                        }
                        else
                        {
                            // Without attributes, every point carries operacao.PRODUTO, so all of
                            // them land in the group returned at the end, each with an empty
                            // attribute list.
                            var pto = new SpatialValue()
                            {
                                productId = operacao.PRODUTO,
                                latitude = fLat,
                                longitude = fLon,
                                elevation = elevation,
                                atts = atts,
                                timeStamp = timeStamp
                            };
                            lock (valoresTask)
                            {
                                valoresTask.Add(pto);
                            }
                        }
                    }
                    catch (Exception)
                    {
                        _qtPtsInvalidos++;
                    }
                }
                catch (Exception)
                {
                    // One invalid point is counted for the whole enumeration failure, not one for
                    // each record left unread.
                    _qtPtsInvalidos++;
                }
                List<SpatialValue> valoresAux = new List<SpatialValue>();
                // Each task adds either its working points or, failing that, its non-working
                // points, never both.
                if (valoresTask.Count > 0)
                {
                    // valoresAux refers to the task's own list, not to a copy.
                    valoresAux = valoresTask;
                }
                else
                {
                    valoresAux = valoresTaskDisp;
                    // Each held-aside point had been taken off _qtPontosImportados, so adding the
                    // list's size restores those counts when the Off points are used.
                    _qtPontosImportados += valoresTaskDisp.Count;
                }

                // Concat followed by ToArray copies every point collected so far into a new array,
                // once for each task.
                valores = valores.Concat(valoresAux).ToArray();
            }


            // Spatial data is released once, after every task has been read, because the records
            // were read twice per task.
            LOG.ReleaseSpatialData();


            // The widest width seen across all tasks is stored for later use.
            _impWidth = dImpWidth;

            // Points are grouped by product name. In attribute mode that is the first product
            // listed for the task, or an empty string when there are none.
            var conjunto = valores.OrderBy(x => x.productId).GroupBy(x => x.productId).ToArray();

            // conjunto is empty when no task produced a point, and retorno then stays empty.
            if (conjunto.Length > 0)
            {
                // Only the group whose product matches operacao.PRODUTO is returned. No featureset
                // is built if no point carries that product, for example when the product names
                // differ.
                var valoresTemp = conjunto.FirstOrDefault(x => x.Key == operacao.PRODUTO);

                if (valoresTemp != null)
                {
                    // ToFeatureset builds the result from the matching points, the client, farm
                    // and field names, the operation name, and the EPSG code last set by CS_CHECK.
                    retorno = ToFeatureset(valoresTemp.ToList(), CLIENTE, FAZENDA, TALHAO, operacao.NOME_OPERACAO, EPSG_OUT);
                }
            }

            // bRet looks only at the counter. It can be true while retorno is empty, for example
            // when no point group matched the operation's product.
            if (_qtPontosImportados > 0)
            {
                bRet = true;
            }
            return new ValueTuple<bool, Featureset>(bRet, retorno);
        }
    }
}
