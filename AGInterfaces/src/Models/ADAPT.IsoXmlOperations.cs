/*
 * Reads one ISO-XML field operation from the loaded ADAPT data model and turns its logged spatial
 * records into a featureset of points for the operation's product. It first takes a working width
 * and a device name from the log's summary and the catalog. Then, for each LOP data block, it
 * checks the coordinate system on the first nonzero point, resolves product names, and turns each
 * kept record's sensor meters into named attributes, converting many units to metric ones. The
 * method shares state with the rest of the partial class: it updates EPSG_OUT, _impWidth and the
 * imported, ignored and invalid point counters, and reads settings such as _percent, _fator,
 * ckbAtts and WORKSTATUS. After all blocks are read, the log's spatial data is released, identical
 * points are merged, and only the points whose product equals operacao.PRODUTO are passed to
 * ToFeatureset.
 */
using AgGateway.ADAPT.ApplicationDataModel.Common;
using AgGateway.ADAPT.ApplicationDataModel.Equipment;
using AgGateway.ADAPT.ApplicationDataModel.LoggedData;
using AgGateway.ADAPT.ApplicationDataModel.Products;
using AgGateway.ADAPT.ApplicationDataModel.Representations;
using AgGateway.ADAPT.ApplicationDataModel.Shapes;
using AgGateway.ADAPT.Representation.UnitSystem.ExtensionMethods;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using Teltano.FieldData;
using Teltano.GeoAPI;
using AgGateway.ADAPT.ApplicationDataModel.Documents;

namespace AGInterfaces.Models
{
	internal partial class ADAPT
	{
        /// <summary>
        /// Returns false with the empty featureset as soon as a block's coordinate check fails.
        /// Otherwise the flag is true when the shared imported-point counter ends above zero, and
        /// the featureset is built only from points whose productId equals operacao.PRODUTO.
        /// </summary>
        private (bool, Featureset) ExtraiDadosOperacaoISOXML(OperacaoCampo operacao)
        {
            // Stays empty and is returned as-is when the coordinate check fails or when no point
            // group matches the operation's product.
            var operacaoFeatureset = new Featureset(GeometryType.Line);

            var retorno = false;

            // Meter unit used as the target of every ConvertToUnit call below, for the implement
            // width and for working-width meter readings.
            var sUom = new UnitOfMeasure
            {
                Code = "m",
                Dimension = UnitOfMeasureDimensionEnum.Length,
                IsReferenceForDimension = false,
                Offset = 0,
                Scale = 0
            };
            // Collects the points of every LOP block in turn, so the merge and grouping at the end
            // see the whole operation.
            var pontosValidos = new SpatialValue[] { };

            // Not reset between LOP blocks, so the thinning pattern driven by _fator runs on
            // across blocks instead of restarting at each one.
            var pointCounter = 0;
            // Reset to 0 for each record. It then takes that record's computed distance.
            double? distTotal = null;
            // Width in meters, shared by all blocks. It is seeded from the implement
            // configuration, may be replaced by the section width of a block, and is raised by any
            // larger working-width reading. Its final value is copied to _impWidth.
            var impWidth = 0d;

            // Only the first log drives the summary lookup, and only its spatial data is released
            // at the end.
            var loggedData = operacao.LOGS[0];

            var summaryProduct = string.Empty;
            var mainDevice = string.Empty;

            // The device lookup follows a chain of first matches: first summary, first stamped
            // set, first metered value, its device configuration, then the device element. If a
            // link is missing, summaryProduct and mainDevice stay empty and impWidth stays 0.
            var summaries = _dataModel.Documents.Summaries.Where(x => x.Id.ReferenceId == loggedData.SummaryId).ToList();
            if (summaries.Count > 0)
            {
                List<AgGateway.ADAPT.ApplicationDataModel.Documents.StampedMeteredValues> stampedMeteredValues = summaries[0].SummaryData?.ToList();
                if (stampedMeteredValues.Count > 0)
                {
                    List<AgGateway.ADAPT.ApplicationDataModel.Documents.MeteredValue> lMeteredValues = stampedMeteredValues[0].Values?.ToList();
                    if (lMeteredValues.Count > 0)
                    {
                        // Only the device configuration of the first metered value is used, even
                        // when the summary lists values from several devices.
                        var deviceConfigID = lMeteredValues[0].DeviceConfigurationId;
                        if (deviceConfigID.HasValue)
                        {
                            var element_configs = _dataModel.Catalog.DeviceElementConfigurations.Where(x => x.Id.ReferenceId == deviceConfigID).ToList();
                            if (element_configs.Count > 0)
                            {
                                var implements = _dataModel.Catalog.DeviceElements.Where(x => x.Id.ReferenceId == element_configs[0].DeviceElementId).ToList();
                                if (implements.Count > 0)
                                {
                                    var implementoPrincipal = implements[0];
                                    // A machine supplies a name for summaryProduct, while an
                                    // implement supplies the width and mainDevice. Any other
                                    // element type falls back to the configuration's own
                                    // description.
                                    if (implementoPrincipal.DeviceElementType == DeviceElementTypeEnum.Machine)
                                    {
                                        if (implementoPrincipal.Description != null)
                                        {
                                            summaryProduct = implementoPrincipal.Description;
                                        }
                                        else if (implementoPrincipal.SerialNumber != null)
                                        {
                                            summaryProduct = implementoPrincipal.SerialNumber;
                                        }
                                    }
                                    else if (implementoPrincipal.DeviceElementType == DeviceElementTypeEnum.Implement)
                                    {
                                        // The implement branch treats the matched configuration as
                                        // an ImplementConfiguration, because the width is read
                                        // from it.
                                        var implConfig = (ImplementConfiguration)element_configs[0];

                                        if (implConfig?.Width != null)
                                        {
                                            // A width coded vrRowWidth is not the full implement
                                            // width, so PhysicalWidth is used in that case. If
                                            // PhysicalWidth is null, impWidth stays 0.
                                            if (implConfig.Width.Representation.Code != "vrRowWidth")
                                            {
                                                impWidth = implConfig.Width.Value.ConvertToUnit(sUom.ToInternalUom());
                                            }
                                            else if (implConfig?.PhysicalWidth != null)
                                            {
                                                impWidth = implConfig.PhysicalWidth.Value.ConvertToUnit(sUom.ToInternalUom());
                                            }
                                        }

                                        if (implementoPrincipal.Description != null)
                                        {
                                            mainDevice = implementoPrincipal.Description;
                                        }
                                        else
                                        {
                                            mainDevice = implementoPrincipal.SerialNumber;
                                        }
                                    }
                                    else
                                    {
                                        // For element types other than machine or implement, the
                                        // configuration description names the summary.
                                        summaryProduct = element_configs[0].Description;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // The catalog description is used when no device produced a name.
            if (string.IsNullOrEmpty(summaryProduct))
                summaryProduct = _dataModel.Catalog.Description;

            // Each LOP block is read on its own: coordinate check, product names, section meters,
            // then the records.
            foreach (var lopData in operacao.LOPDATAS)
            {

                // Scans for the first record whose latitude and longitude are both nonzero. Only
                // that point is used to check the coordinate system for this block.
                foreach (var record in lopData.GetSpatialRecords())
                {
                    if (record != null)
                    {
                        var lat = ((AgGateway.ADAPT.ApplicationDataModel.Shapes.Point)record.Geometry).Y;
                        var lon = ((AgGateway.ADAPT.ApplicationDataModel.Shapes.Point)record.Geometry).X;

                        if (lat != 0 && lon != 0)
                        {

                            // Item2 is kept in EPSG_OUT, so later blocks check against it and
                            // ToFeatureset builds with it. Item1 tells whether the point fits that
                            // system.
                            var ret = IMPORT.CS_CHECK(lat, lon, EPSG_OUT);
                            EPSG_OUT = ret.Item2;

                            if (!ret.Item1)
                            {
                                // A failed check ends the whole operation at once, leaving the
                                // points gathered so far unused.
                                return (false, operacaoFeatureset);
                            }

                            if (operacaoFeatureset != null)
                            {
                                operacaoFeatureset.EPSG = EPSG_OUT;
                            }

                            // One checked point per block is enough, so the scan stops here.
                            break;
                        }
                    }

                }

                var productList = new List<string>();
                var valoresPontos = new List<SpatialValue>();
                var valoresPontosRemovidos = new List<SpatialValue>();
                // Keeps the width known before this block, because ProcessImplementSections
                // overwrites impWidth through its out parameter.
                var valWidth = impWidth;
                var prodSections = this.ProcessImplementSections(lopData, this._catalog, out impWidth);
                var metSections = GetMetersBySection(prodSections);
                // A width that was already known wins over the section width. Example: the
                // configuration gave 12 m and the sections give 9 m, so impWidth goes back to 12.
                // If no width was known before (0), the 9 m section width is kept.
                if (!(impWidth == valWidth) && valWidth > 0)
                    impWidth = valWidth;
                // Builds a list of distinct product names for this block. Its first entry becomes
                // the productId of every point when ckbAtts is true.
                foreach (var prod in lopData.ProductIds)
                {
                    var product = this._catalog.Products.FirstOrDefault(x => x.Id.ReferenceId == prod);
                    if (product != null)
                    {
                        if (product.ProductType == ProductTypeEnum.Mix)
                        {
                            var name = string.Empty;
                            foreach (var component in ((MixProduct)product).ProductComponents)
                            {
                                AgGateway.ADAPT.ApplicationDataModel.Products.Product componente = this._catalog.Products.FirstOrDefault(x => x.Id.ReferenceId == component.IngredientId);
                                if (!string.IsNullOrEmpty(componente.Description))
                                    name += componente.Description + " + ";
                            }
                            // Drops the trailing separator. Example: components "A" and "B" give
                            // "A + B + ", which becomes "A + B". Components without a description
                            // are left out of the name.
                            if (name.EndsWith(" + ")) name = name.Substring(0, name.Length - 3);
                            if (!productList.Contains(name))
                            {
                                productList.Add(name);
                            }
                        }
                        else if (product.ProductType == ProductTypeEnum.CropVariety)
                        {
                            CropVarietyProduct variedade = (CropVarietyProduct)product;
                            AgGateway.ADAPT.ApplicationDataModel.Products.Crop cultura = this._catalog.Crops.FirstOrDefault(x => x.Id.ReferenceId == variedade.CropId);
                            // A crop variety is named by its crop, so varieties of the same crop
                            // share one entry.
                            if (!productList.Contains(cultura.Name))
                            {
                                productList.Add(cultura.Name);
                            }
                        }
                        else
                        {
                            if (!productList.Contains(product.Description))
                            {
                                productList.Add(product.Description);
                            }
                        }
                    }
                }

                try
                {
                    // The previous point and time restart with each block, so speed and distance
                    // are never computed across two blocks.
                    var previousPoint = new Teltano.FieldData.Point(0, 0);
                    var previousDate = new DateTime();

                    // A record that fails is counted as invalid, and the rest of the LOP is still
                    // read.
                    foreach (var record in lopData.GetSpatialRecords())
                    try
                    {
                        // Because this reset happens before anything can change distTotal, the
                        // distTotal == 0 check further down is true for each record that reaches
                        // it.
                        distTotal = 0;
                        var distancia = 0d;
                        var velocidade = 0d;
                        pointCounter++;
                        // When thinning is on, a record is kept only when the counter modulo
                        // _fator equals 1. Example: with _fator 4, counters 1, 5 and 9 are kept
                        // and the rest are skipped.
                        if (_percent != 100)
                        {
                            var res = pointCounter % _fator;
                            if ((res == 0) || res > 1)
                            {
                                continue;
                            }
                        }
                        // The record is counted first, and the count is taken back when the
                        // coordinates turn out to be zero.
                        _qtPontosImportados++;

                        var lstMeterValues = new List<Teltano.FieldData.MeterValue>();

                        var lat = ((AgGateway.ADAPT.ApplicationDataModel.Shapes.Point)record.Geometry).Y;
                        var lon = ((AgGateway.ADAPT.ApplicationDataModel.Shapes.Point)record.Geometry).X;

                        // A zero latitude or longitude marks a missing fix. Such records are
                        // dropped and do not update the previous point.
                        if (lat == 0 || lon == 0)
                        {
                            _qtPontosImportados--;
                            continue;
                        }


                        var alt = ((AgGateway.ADAPT.ApplicationDataModel.Shapes.Point)record.Geometry).Z;
                        var dat = record.Timestamp;

                        // With ckbAtts on, the point gets speed, distance and all sensor
                        // attributes. With it off, the point keeps only position, time and the
                        // operation's product.
                        if (ckbAtts)
                        {
                            var actualPoint = new Teltano.FieldData.Point(lon, lat).ToUtm();

                            // The first usable record of a block only seeds the previous point, so
                            // its distance and speed stay 0.
                            if (previousPoint.X != 0 && previousPoint.Y != 0)
                            {
                                var tempo = dat.Subtract(previousDate);
                                var timeDiff = tempo.TotalSeconds;

                                distancia = actualPoint.Distance(previousPoint);
                                previousDate = dat;
                                previousPoint = actualPoint;

                                if (distancia > 0 && timeDiff > 0)
                                {
                                    // Distance is taken between UTM points and time is in seconds,
                                    // and the factor 3.6 turns m/s into km/h. Example: 10 m in 2 s
                                    // gives 5 m/s, which becomes 18 km/h. A zero distance or a
                                    // zero or negative time leaves speed at 0.
                                    velocidade = (distancia / timeDiff) * 3.6;
                                }
                            }
                            else
                            {
                                previousDate = dat;
                                previousPoint = actualPoint;
                            }

                            //Recuperando os valores dos sensores

                            foreach (var device in metSections.Keys)
                            {
                                // Every working datum of every section device is read from this
                                // record. A null meter value means the record carries none for it,
                                // and it is skipped.
                                var meter = metSections[device];
                                foreach (var workDat in meter)
                                {
                                    var pointMeter = record.GetMeterValue(workDat);
                                    if (pointMeter != null)
                                    {
                                        Teltano.FieldData.MeterValue objMeterValue = new Teltano.FieldData.MeterValue();

                                        // Choosing the key: codes starting with "vr" or "dti" are
                                        // kept as they are. Other codes become "dtRecordingStatus"
                                        // for the working state, keep the description for fuel
                                        // meters, or go through DDIDecode. A code with no
                                        // description is kept as it is.
                                        if (!(workDat.Representation.Code.StartsWith("vr", StringComparison.InvariantCultureIgnoreCase)
                                            || workDat.Representation.Code.StartsWith("dti", StringComparison.InvariantCultureIgnoreCase)))
                                        {
                                            if (workDat.Representation.Description != null)
                                            {
                                                if (workDat.Representation.Description.StartsWith("In Work", StringComparison.InvariantCultureIgnoreCase)
                                                    || workDat.Representation.Code == "dtRecordingStatus")
                                                {
                                                    objMeterValue.key = "dtRecordingStatus";
                                                }
                                                else if (workDat.Representation.Description.StartsWith("Fuel", StringComparison.InvariantCultureIgnoreCase))
                                                {
                                                    objMeterValue.key = workDat.Representation.Description;
                                                }
                                                else
                                                {
                                                    objMeterValue.key = DDIDecode(workDat.Representation.Code);
                                                }
                                            }
                                            else
                                            {
                                                objMeterValue.key = workDat.Representation.Code;
                                            }
                                        }
                                        else
                                        {
                                            objMeterValue.key = workDat.Representation.Code;
                                        }

                                        // An enumerated meter stores the member's value text as
                                        // the value and the member's code as the unit.
                                        if (workDat is EnumeratedWorkingData)
                                        {
                                            var eRep = pointMeter as EnumeratedValue;
                                            objMeterValue.value = eRep != null ? eRep.Value.Value.ToString(_invariantCulture).Trim() : "";
                                            objMeterValue.unit = eRep?.Value.Code.ToString(_invariantCulture).Trim() ?? "";
                                        }
                                        else
                                        {
                                            var nRep = pointMeter as NumericRepresentationValue;
                                            // Keys starting with "E" are renamed to the
                                            // user-provided unit code, but only when that code
                                            // still has a letter, digit, underscore or hyphen
                                            // after all other characters are stripped.
                                            if (objMeterValue.key.StartsWith("E", StringComparison.InvariantCultureIgnoreCase))
                                            {
                                                if (nRep.UserProvidedUnitOfMeasure?.Code != null)
                                                {
                                                    if (!string.IsNullOrEmpty(Regex.Replace(nRep.UserProvidedUnitOfMeasure.Code, @"[^A-Za-z0-9_-]", "")))
                                                    {
                                                        objMeterValue.key = nRep.UserProvidedUnitOfMeasure.Code;
                                                    }
                                                }
                                            }

                                            // A missing user unit means a scale of 1, so the raw
                                            // value is used. A scale of 0 hands the value to
                                            // ConverteUnidade. Any other scale multiplies the
                                            // value, except for units starting with "kg" or "l".
                                            // Example: scale 0.01 on 250 gives 2.5.
                                            double scale = nRep.UserProvidedUnitOfMeasure?.Scale ?? 1;
                                            if (scale == 1)
                                            {
                                                objMeterValue.value = (nRep?.Value.Value ?? 0).ToString(_invariantCulture).Trim();
                                            }
                                            else if (scale == 0)
                                            {
                                                // Only the converted value is kept. The unit is
                                                // still set from the unit codes below.
                                                ConverteUnidade(nRep.Value.Value, nRep.UserProvidedUnitOfMeasure.Code.Trim(), out double valorConvertido, out string unidadeConvertido);
                                                objMeterValue.value = valorConvertido.ToString(_invariantCulture).Trim();
                                            }
                                            else
                                            {
                                                if (nRep.UserProvidedUnitOfMeasure.Code != null)
                                                {
                                                    // Values in units starting with "kg" or "l" are
                                                    // taken as they are, whatever the scale.
                                                    if (nRep.UserProvidedUnitOfMeasure.Code.StartsWith("kg", StringComparison.InvariantCultureIgnoreCase) ||
                                                        nRep.UserProvidedUnitOfMeasure.Code.StartsWith("l", StringComparison.InvariantCultureIgnoreCase))
                                                    {
                                                        objMeterValue.value = (nRep?.Value.Value ?? 0).ToString(_invariantCulture).Trim();
                                                    }
                                                    else
                                                    {
                                                        objMeterValue.value = ((nRep?.Value.Value ?? 0) * scale).ToString(_invariantCulture).Trim();
                                                    }
                                                }
                                                else
                                                {
                                                    objMeterValue.value = ((nRep?.Value.Value ?? 0) * scale).ToString(_invariantCulture).Trim();
                                                }
                                            }
                                            // The unit comes from the user-provided code first,
                                            // then from the value's own unit, and is empty
                                            // otherwise.
                                            if (nRep?.UserProvidedUnitOfMeasure?.Code != null)
                                            {
                                                objMeterValue.unit = nRep?.UserProvidedUnitOfMeasure.Code.ToString().Trim();
                                            }
                                            else if (nRep?.Value.UnitOfMeasure?.Code != null)
                                            {
                                                objMeterValue.unit = nRep?.Value.UnitOfMeasure.Code.ToString().Trim();
                                            }
                                            else
                                            {
                                                objMeterValue.unit = "";
                                            }

                                            // Rates, yields, productivity and speeds are
                                            // normalized to a shared unit set. The actual and
                                            // target rate keys are also renamed to the importer's
                                            // common attribute names.
                                            if (objMeterValue.key == "vrAppRateMassActual" || objMeterValue.key == "vrAppRateMassTarget" ||
                                                    objMeterValue.key == "vrAppRateVolumeActual" || objMeterValue.key == "vrAppRateVolumeTarget" || objMeterValue.key == "vrAppRateVolumeSetPoint" ||
                                                    objMeterValue.key == "vrSeedRateMassActual" || objMeterValue.key == "vrSeedRateMassTarget" ||
                                                    objMeterValue.key == "vrSeedRateSeedsActual" || objMeterValue.key == "vrSeedRateSeedsTarget" || objMeterValue.key == "vrSeedRateSeedsSetPoint" ||
                                                    objMeterValue.key == "vrAreaProductivity" || objMeterValue.key == "vrMassProductivity" ||
                                                    objMeterValue.key == "vrYieldWetMassFlow" || objMeterValue.key == "vrYieldMassPerArea" || objMeterValue.key == "vrYieldWetMassPerArea" || objMeterValue.key == "vrYieldWetMass" ||
                                                    objMeterValue.key == "vrYieldRawMassCanePerArea" || objMeterValue.key == "vrYieldRawMassCane" ||
                                                    objMeterValue.key == "vrWheelSpeed" || objMeterValue.key == "vrVehicleSpeed" || objMeterValue.key == "vrGPSSpeed")
                                            {
                                                // Mass, volume and seed rates all share one actual
                                                // key and one target key. Because of the
                                                // first-key-wins rule below, only the first rate
                                                // read for a record is kept.
                                                if (objMeterValue.key == "vrAppRateMassActual" || objMeterValue.key == "vrAppRateVolumeActual" || objMeterValue.key == "vrSeedRateMassActual" || objMeterValue.key == "vrSeedRateSeedsActual")
                                                {
                                                    objMeterValue.key = IMPORT.RATEACTUAL_ATT;
                                                }
                                                else if (objMeterValue.key == "vrAppRateMassTarget" || objMeterValue.key == "vrAppRateVolumeTarget" || objMeterValue.key == "vrAppRateVolumeSetPoint" ||
                                                        objMeterValue.key == "vrSeedRateMassTarget" || objMeterValue.key == "vrSeedRateSeedsTarget" || objMeterValue.key == "vrSeedRateSeedsSetPoint")
                                                {
                                                    objMeterValue.key = IMPORT.RATETARGET_ATT;
                                                }

                                                // The source unit comes from the value's own unit of
                                                // measure, not from the user-provided code used
                                                // above for the unit field.
                                                var un = Teltano.Utils.TeltanoMath.UnitNameFromAdapt(nRep.Value.UnitOfMeasure.Code);

                                                // Identificando a unidade convertida
                                                var uc = un;
                                                // Maps the source unit to its metric counterpart.
                                                // Example: "lb/ac" becomes "kg/ha" and "mi/h"
                                                // becomes "km/h". Units with no mapping keep their
                                                // name, so the conversion leaves them in the same
                                                // unit.
                                                if (un == "mm3/m2" || un == "cm3/m2" || un == "l/m2" || un == "ml/ha")
                                                {
                                                    uc = "l/ha";
                                                }
                                                else if (un == "mm3" || un == "cm3" || un == "m3")
                                                {
                                                    uc = "l";
                                                }
                                                else if (un == "mg/m2" || un == "g/m2" || un == "g/ha" || un == "mg/ha" || un == "lb/ac" || un == "lb/ha")
                                                {
                                                    uc = "kg/ha";
                                                }
                                                else if (un == "mg" || un == "g" || un == "lb")
                                                {
                                                    uc = "kg";
                                                }
                                                else if (un == "lb/hr")
                                                {
                                                    uc = "kg/hr";
                                                }
                                                else if (un == "mg/s" || un == "mg/sec" || un == "g/s" || un == "g/sec" || un == "lb/s" || un == "lb/sec")
                                                {
                                                    uc = "kg/s";
                                                }
                                                else if (un == "ac/h" || un == "ac/hr")
                                                {
                                                    uc = "ha/hr";
                                                }
                                                else if (un == "seeds/ac")
                                                {
                                                    uc = "seeds/ha";
                                                }
                                                else if (un == "ac")
                                                {
                                                    uc = "ha";
                                                }
                                                else if (un == "m/s" || un == "m/sec" || un == "meters per second" || un == "mi/h" || un == "mi/hr")
                                                {
                                                    uc = "km/h";
                                                }

                                                // A value of exactly "0" is not converted, since it
                                                // is 0 in any of these units, but it still gets the
                                                // new unit name.
                                                if (objMeterValue.value != "0")
                                                {
                                                    var valorC = Teltano.Utils.TeltanoMath.ConvertUnit(objMeterValue.value, un, uc);
                                                    objMeterValue.value = valorC;
                                                    objMeterValue.unit = uc;
                                                }
                                                else
                                                {
                                                    objMeterValue.unit = uc;
                                                }


                                            }
                                            else if (objMeterValue.key == "0046" || objMeterValue.key == "vrWorkingWidthActual")
                                            {
                                                // Working-width readings are taken in meters and
                                                // raise the shared width, which then holds the
                                                // largest value seen. Example: a width of 9 with a
                                                // reading of 12 becomes 12, and a later reading of 6
                                                // is still stored as 12. This raised width also
                                                // feeds vrWidth and _impWidth.
                                                var valorF = nRep.Value.ConvertToUnit(sUom.ToInternalUom());
                                                objMeterValue.unit = "m";

                                                if (impWidth < valorF) impWidth = valorF;
                                                if (impWidth > 0) objMeterValue.value = impWidth.ToString(_invariantCulture);
                                            }
                                            else
                                            {
                                                var un = Teltano.Utils.TeltanoMath.UnitNameFromAdapt(objMeterValue.unit);
                                                objMeterValue.unit = un;
                                            }
                                        }

                                        // The first meter with a given key wins, and later meters
                                        // with the same key in the same record are dropped.
                                        if (lstMeterValues.Find(x => x.key == objMeterValue.key) == null) lstMeterValues.Add(objMeterValue);
                                    }
                                }
                            }

                            // Adds the known width as vrWidth in meters when no sensor supplied
                            // that key. Nothing is added while the width is 0.
                            if (impWidth > 0)
                            {
                                var larg = lstMeterValues.Find(x => x.key == "vrWidth");

                                if (larg == null)
                                {
                                    larg = new Teltano.FieldData.MeterValue()
                                    {
                                        key = "vrWidth",
                                        value = impWidth.ToString(_invariantCulture),
                                        unit = "m"
                                    };
                                    lstMeterValues.Add(larg);
                                }
                            }

                            // Each point ends up with a recording status. When none was metered
                            // the point is marked as recording; a metered 0 or 1 is mapped to the
                            // not-recording or recording code.
                            var meterStatus = lstMeterValues.Find(x => x.key == "dtRecordingStatus");
                            if (meterStatus == null)
                            {
                                //criar status 
                                meterStatus = new MeterValue();
                                meterStatus.key = "dtRecordingStatus";
                                meterStatus.unit = "5003"; //Recording
                                meterStatus.value = "1";

                                lstMeterValues.Add(meterStatus);
                            }
                            else
                            {
                                // Status values other than "0" and "1" keep whatever unit the
                                // meter gave them.
                                if (meterStatus.value == "0")
                                    meterStatus.unit = "5004"; //NotRecording
                                else if (meterStatus.value == "1")
                                    meterStatus.unit = "5003"; //Recording

                            }

                            // Points with ckbAtts on use the first product name of the block, or
                            // an empty string when the block lists none.
                            var productId = "";
                            if (productList.Count > 0)
                                productId = productList[0];


                            bool removeOn = false;

                            // With WORKSTATUS off, not-recording points are moved from the
                            // imported count to the ignored count and kept apart. They can still
                            // be used if the block has no other points.
                            if (!WORKSTATUS)
                            {
                                var works = lstMeterValues.Find(x => x.key == "dtRecordingStatus");
                                if (works != null)
                                {
                                    if (works.unit == "5004")  //Attribute Working Status
                                    {
                                        _qtPontosImportados--;
                                        _qtPontosIgnorados++;
                                        removeOn = true;
                                    }
                                }
                            }
                            // Always entered, as distTotal was set to 0 for this record. The
                            // computed distance and speed are added only when no sensor supplied
                            // those keys, so a metered vrVehicleSpeed, already in km/h, takes
                            // precedence.
                            if (distTotal == 0)
                            {
                                distTotal = distancia;


                                var metDTR = lstMeterValues.Find(x => x.key == "vrDistanceTraveled");
                                if (metDTR == null)
                                {
                                    metDTR = new Teltano.FieldData.MeterValue();
                                    metDTR.key = "vrDistanceTraveled";
                                    metDTR.unit = "m";
                                    metDTR.value = Convert.ToString(distTotal, _invariantCulture);
                                    lstMeterValues.Add(metDTR);
                                }


                                var metSpeed = lstMeterValues.Find(x => x.key == "vrVehicleSpeed");
                                if (metSpeed == null)
                                {
                                    metSpeed = new Teltano.FieldData.MeterValue();
                                    metSpeed.key = "vrVehicleSpeed";
                                    metSpeed.unit = "km/h";
                                    // Speed is 0 for a block's first point and whenever the
                                    // distance or time gap was not positive.
                                    metSpeed.value = Convert.ToString(velocidade, _invariantCulture);
                                    lstMeterValues.Add(metSpeed);
                                }
                            }

                            var point = new SpatialValue
                            {
                                productId = productId,
                                latitude = lat,
                                longitude = lon,
                                elevation = alt,
                                atts = lstMeterValues,
                                timeStamp = dat
                            };

                            // Not-recording points go to a separate list so the block can fall
                            // back to them when it has no working points.
                            if (!removeOn)
                            {
                                lock (valoresPontos)
                                {
                                    valoresPontos.Add(point);
                                }
                            }
                            else
                            {
                                lock (valoresPontosRemovidos)
                                {
                                    valoresPontosRemovidos.Add(point);
                                }
                            }

                        }
                        else
                        {
                            // Without attributes, each point takes the operation's own product, so
                            // all of them can match the final product group.
                            var point = new SpatialValue
                            {
                                productId = operacao.PRODUTO,
                                latitude = lat,
                                longitude = lon,
                                elevation = alt,
                                atts = lstMeterValues,
                                timeStamp = dat
                            };
                            lock (valoresPontos) valoresPontos.Add(point);
                        }
                    }
                    catch (Exception)
                    {
                        _qtPtsInvalidos++;
                    }

                }
                catch (Exception)
                {
                    // Counts one invalid point for a failure outside a single record, such as when
                    // the records of the block cannot be enumerated.
                    _qtPtsInvalidos++;
                }

                var listaPontosOperacao = new List<SpatialValue>();
                // A block with no working points keeps its not-recording ones instead and adds
                // them back to the imported count. Example: 50 points all not recording give −50
                // then +50 imported, while the ignored count keeps the +50.
                if (valoresPontos.Count > 0)
                {
                    listaPontosOperacao = valoresPontos;
                }
                else
                {
                    listaPontosOperacao = valoresPontosRemovidos;
                    _qtPontosImportados += valoresPontosRemovidos.Count;
                }
                // Appends this block's chosen points to the running array for the operation.
                pontosValidos = pontosValidos.Concat(listaPontosOperacao).ToArray();


            }
            // Called after every block has been read, since the records come from this log's
            // spatial data.
            loggedData.ReleaseSpatialData();
            // Publishes the final width, which is the last block's width raised by any
            // working-width readings.
            _impWidth = impWidth;

            // Merges identical points gathered from all blocks before they are grouped by product.
            pontosValidos = pontosValidos.MergeIdenticalPoints();

            // Groups the points by product name. Only the group whose key equals operacao.PRODUTO
            // is used below.
            var idxOpProdutos = pontosValidos.OrderBy(x => x.productId).GroupBy(x => x.productId).ToArray();
            if (idxOpProdutos.Any(x => x.Key == operacao.PRODUTO))
            {
                // No featureset is built if no group has operacao.PRODUTO as its key. Points whose
                // product came from productList, which happens when ckbAtts is true, only match if
                // that name equals PRODUTO.
                var pontos = idxOpProdutos.First(x => x.Key == operacao.PRODUTO).ToList();

                // If the first two points have different attribute counts, the first one is
                // dropped. Example: 5 attributes on the first point against 6 on the second
                // removes the first.
                if (pontos.Count > 1)
                {
                    if (pontos[0].atts.Count != pontos[1].atts.Count)
                    {
                        pontos.RemoveAt(0);
                    }
                }

                // Builds the featureset with the coordinate system set by the checks, along with
                // the client, farm, field and operation names.
                operacaoFeatureset = ToFeatureset(pontos.ToList(), CLIENTE, FAZENDA, TALHAO, operacao.NOME_OPERACAO, EPSG_OUT);
            }

            // The flag reads the shared counter, which this method adds to but never resets.
            if (_qtPontosImportados > 0) retorno = true;

            return (retorno, operacaoFeatureset);
        }
    }
}
