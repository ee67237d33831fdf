/*
 * Imports the checked child items of the tree's expanded top-level nodes through
 * VERION.ImportVerion and appends each non-empty result to the caller's list, optionally writing
 * it as a shapefile. Settings from the form are copied into VERION before any item is imported.
 * Node colours track progress: green while importing, blue and unchecked on success, red when no
 * features came back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using Teltano.GeoAPI;
using AGInterfaces.Models;
using System.Drawing.Drawing2D;
using AgGateway.ADAPT.ISOv4Plugin;
using AgGateway.ADAPT.ApplicationDataModel.Logistics;
using AgGateway.ADAPT.ApplicationDataModel.Common;
using AgGateway.ADAPT.ApplicationDataModel.LoggedData;
using AgGateway.ADAPT.ApplicationDataModel.ADM;
using AgGateway.ADAPT.ApplicationDataModel.Representations;
using CNHVoyager2;
using AgGateway.ADAPT.Representation.RepresentationSystem.ExtensionMethods;
using Trimble.Ag.FarmModel.TMX;
using AgGateway.ADAPT.PluginManager;
using AgGateway.ADAPT.ApplicationDataModel.Equipment;
using AGK_Translation_Loader;
using Teltano.Licensing;
using LicenseProvider = Teltano.Licensing.LicenseProvider;
using ADM = AgGateway.ADAPT.ApplicationDataModel;
using Newtonsoft.Json.Linq;

namespace AGInterfaces {
    public partial class IMPORT : Form {
        /// <summary>
        /// LFS is only appended to, never cleared, so results add to whatever the caller already
        /// holds.
        /// </summary>
        private void ReadVERION(List<Featureset> LFS) {
            if (!Licensing.authorized)
                throw LicenseProvider.exception;
            // Copied once before the loop, so every item in this run uses the same attribute,
            // percent and factor settings.
            VERION.ckbAtts = ckbAtts.Checked;
            VERION._percent = _percent;
            VERION._fator = _fator;
            foreach (TreeNode node in tree.Nodes) { // From Nodes row
                // Children of a collapsed parent are skipped even if they are checked.
                if (node.IsExpanded) {
                    foreach (TreeNode nodeItem in node.Nodes) { // From Nodes
                        if (nodeItem.Checked) {  // só pega os selecionados para conversão
                            lbStatus.Text = I18n.TXT("@Adapt_lbStatus_Extrair") + ": " + nodeItem.Text + "...";
                            statusStrip.Update();
                            tree.Invoke(new Action(() => {
                                nodeItem.ForeColor = Color.Green;
                                tree.Update();
                            }));
                            // The projection is saved and then restored after the import, so
                            // forcing 4326 for shapefile output affects only this one import call.
                            int BACK_EPSG_PROJ = EPSG_PROJ;
                            if (_convert2shp) EPSG_PROJ = 4326;  // 4326 para podergerar o .SHP
                            (bool processed, Featureset fs, int count) = VERION.ImportVerion(nodeItem.Name, EPSG_PROJ);
                            Featureset fs1 = fs;
                            EPSG_PROJ = BACK_EPSG_PROJ;
                            if (fs1.Features.Count > 0) {
                                tree.Invoke(new Action(() => {
                                    // Unchecking a finished item means a later run skips it,
                                    // because only checked items are imported.
                                    nodeItem.Checked = false;
                                    nodeItem.ForeColor = Color.Blue;
                                    tree.Update();
                                }));
                                LFS.Add(fs1);
                                if (ckbGenerateSHP.Checked || _convert2shp) {
                                    // nodeItem.Name is used as a file path; for example,
                                    // "...\FarmA\log.vrn" gives the name "FarmA_log".
                                    string FileName = new DirectoryInfo(nodeItem.Name).Parent.Name + "_" + Path.GetFileNameWithoutExtension(nodeItem.Name);
                                    Convert2Shapefile(fs1, FileName, null, null, null);
                                }
                            } else {
                                // This method only ever sets the flag to true, so one empty item
                                // marks the whole run.
                                _anyEmpty = true; // Tem algum vazio!
                                tree.Invoke(new Action(() => {
                                    nodeItem.ForeColor = Color.Red;
                                    tree.Update();
                                }));
                                lbStatus.Text = I18n.TXT("@Adapt_lbStatus_Vazio");
                                statusStrip.Update();
                            }
                        }
                    }
                }
            }  // For node
        } // ReadVERION

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            // components is null when the designer added none, hence the check.
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    } // IMPORT
}
