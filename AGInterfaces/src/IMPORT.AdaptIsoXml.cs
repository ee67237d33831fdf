/*
 * Loads farm-management data from a chosen folder into the form's tree view, lets the user pick
 * layers, and extracts the checked ones into feature sets. Each Populate method creates an ADAPT
 * reader, calls ImportStream, then builds client, farm and field nodes through PreencheNodes and
 * stores the reader in _impInstance, which the other methods cast back. Field nodes carry a
 * List<ADAPT.IDS> in Tag; FieldNodeExpandAdapt fills their layer children on first expansion,
 * tagging each with an index into that list. ReadAdapt then walks the checked layer nodes and
 * resolves each index back to its IDS. A separate PreencheNodes overload builds the same client,
 * farm and field levels from two CN1_OBJ lists.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AGK_Translation_Loader;
using AGInterfaces.Models;
using static AGInterfaces.Models.CNH;
using Teltano.GeoAPI;

namespace AGInterfaces
{
  public partial class IMPORT : Form
  {
    #region CNH

    /// <summary>
    /// The first list always adds new nodes. The second list reuses any same-named node found at
    /// the same level; Find with false does not search deeper. So a client named in both lists
    /// yields one root.
    /// </summary>
    private void PreencheNodes(List<CN1_OBJ> LCFTG, List<CN1_OBJ> LCFTT)
    {
      //Exibe na tela ex.:      
      //CLIENTE --> FAZENDA (int) --> TALHAO (int) --> PONTO (int)
      var a1 = LCFTG.OrderBy(x => x.CLIENTE_NOME).GroupBy(x => x.CLIENTE_NOME).ToList();
      foreach (var b in a1)
      {
        TreeNode t1 = tree.Nodes.Add(b.Key, b.Key);
        var a2 = b.OrderBy(x => x.FAZENDA_NOME).GroupBy(x => x.FAZENDA_NOME).ToList();
        foreach (var c in a2)
        {
          TreeNode t2 = t1.Nodes.Add(c.Key, c.Key);
          var a3 = c.OrderBy(x => x.TALHAO_NOME).GroupBy(x => x.TALHAO_NOME).ToList();
          foreach (var d in a3)
          {
            TreeNode t3 = t2.Nodes.Add(d.Key, d.Key);
            var e = d.GroupBy(x => x.OBJ_NOME).ToList();
            foreach (var f in e)
            {
              string tipo = f.FirstOrDefault().TIPO;
              TreeNode t4;
              // Boundary and obstacle nodes show only the type in brackets, while the key stays
              // the object name.
              if (tipo == I18n.TXT("@BOUNDARIES") || tipo == I18n.TXT("@OBSTACLES"))
                t4 = t3.Nodes.Add(f.Key, "(" + tipo + ")");
              else
                t4 = t3.Nodes.Add(f.Key, "(" + tipo + ") " + f.Key);
              // Only the first object of each name group is attached to the node.
              t4.Tag = f.ToList()[0];
            }
          }
        }
      }
      //SN --> FAZENDA (int) --> TALHAO (int) --> PONTO (int)                              
      var a4 = LCFTT.OrderBy(x => x.CLIENTE_NOME).GroupBy(x => x.CLIENTE_NOME).ToList();
      foreach (var b in a4)
      {
        // A null name becomes the localized default and serves as both key and text, so all
        // unnamed clients share one node.
        TreeNode tn1 = tree.Nodes.Find(b.Key ?? I18n.TXT("@Adapt_CLIENTE"), false).Length == 0 ? tree.Nodes.Add(b.Key ?? I18n.TXT("@Adapt_CLIENTE"), b.Key ?? I18n.TXT("@Adapt_CLIENTE")) : tree.Nodes.Find(b.Key ?? I18n.TXT("@Adapt_CLIENTE"), false)[0];
        var a5 = b.OrderBy(x => x.FAZENDA_NOME).GroupBy(x => x.FAZENDA_NOME).ToList();
        foreach (var c in a5)
        {
          TreeNode tn2 = tn1.Nodes.Find(c.Key ?? I18n.TXT("@Adapt_FAZENDA"), false).Length == 0 ? tn1.Nodes.Add(c.Key ?? I18n.TXT("@Adapt_FAZENDA"), c.Key ?? I18n.TXT("@Adapt_FAZENDA")) : tn1.Nodes.Find(c.Key ?? I18n.TXT("@Adapt_FAZENDA"), false)[0];
          var a6 = c.OrderBy(x => x.TALHAO_NOME).GroupBy(x => x.TALHAO_NOME).ToList();
          foreach (var d in a6)
          {
            TreeNode tn3 = tn2.Nodes.Find(d.Key ?? I18n.TXT("@Adapt_TALHAO"), false).Length == 0 ? tn2.Nodes.Add(d.Key ?? I18n.TXT("@Adapt_TALHAO"), d.Key ?? I18n.TXT("@Adapt_TALHAO")) : tn2.Nodes.Find(d.Key ?? I18n.TXT("@Adapt_TALHAO"), false)[0];
            tn2.Expand();
            // Unlike the first list, objects here are ordered by descending name.
            var a7 = d.OrderByDescending(x => x.OBJ_NOME).GroupBy(x => x.OBJ_NOME).ToList();
            foreach (var e in a7)
            {
              string tipo = e.FirstOrDefault().TIPO;
              var n = tn3.Nodes.Add(e.Key, "(" + tipo + ") " + e.Key);
              n.Tag = e.ToList()[0];
            }
          }
        }
      }
    }

    #endregion

    #region ADAPT\IsoXML

    /// <summary>
    /// Expects four tree levels: client, farm, field (Tag is a List&lt;ADAPT.IDS&gt;) and layer
    /// (Tag is an int index into that list). Node colours report progress: green while extracting,
    /// blue on success, red when empty.
    /// </summary>
    private void ReadAdapt(List<Featureset> LFS)
    {
      ADAPT _cards = (ADAPT)_impInstance;
      // EPSG 4326 is WGS 84 latitude/longitude, used whenever shapefile conversion is forced.
      if (_convert2shp)
        _cards.EPSG_OUT = 4326; //compatibilidade com shapefiles
      else
        _cards.EPSG_OUT = this.EPSG_PROJ;

      // These are static members of ADAPT, so they are set once here before any extraction.
      ADAPT.WORKSTATUS = ckbWorkStatus.Checked;
      ADAPT.ckbAtts = ckbAtts.Checked;
      ADAPT._percent = _percent;
      ADAPT._fator = _fator;
      foreach (TreeNode t in tree.Nodes)
      {
        foreach (TreeNode t1 in t.Nodes)
        {
          foreach (TreeNode t2 in t1.Nodes)
          {
            var _idCards = (List<ADAPT.IDS>)t2.Tag;
            foreach (TreeNode t3 in t2.Nodes)
            {
              if (t3.Checked)
              {
                // The layer's int Tag, set in FieldNodeExpandAdapt, picks the IDS entry its layer
                // came from.
                var id = _idCards[(int)t3.Tag];
                lbStatus.Text = I18n.TXT("@Adapt_lbStatus_Extrair") + ": " + id.TALHAO_NOME + " - " + t3.Text + "...";
                statusStrip.Update();
                // Invoke runs the colour change on the tree's thread, and Update repaints at once
                // so the change shows during a long extraction.
                tree.Invoke(new Action(() =>
                {
                  t3.ForeColor = Color.Green;
                  tree.Update();
                }
                 ));
                var (b, fs) = _cards.ExtraiDados(id, t3.Text);
                // Success needs both the returned flag and at least one feature; anything else
                // takes the empty branch.
                if (b & fs.Features.Count > 0)
                {
                  fs.Features.AddMissingFields();
                  tree.Invoke(new Action(() =>
                  {
                    // Unchecking a successful layer means a later run skips it.
                    t3.Checked = false;
                    t3.ForeColor = Color.Blue;
                    tree.Update();
                  }
                  ));
                  LFS.Add(fs);
                  // A null _LATTs makes the comparison false, so nothing is exported.
                  if (_LATTs?.Count > 0)
                    ExportFullAttNames(";", _LATTs, t3.Text, id.CLIENTE_NOME, id.FAZENDA_NOME, id.TALHAO_NOME);
                  // Shows valid points against the total, for example 1,500 imported with 20
                  // invalid out of 2,000 gives "1,480 de 2,000".
                  lbStatus.Text = $"{_cards._qtPontosImportados - _cards._qtPtsInvalidos,0:N0} de {_cards._qtPontosTotal,0:N0} " + I18n.TXT("@Adapt_SUCESSO") + "!!";
                  statusStrip.Update();
                  if (ckbGenerateSHP.Checked || _convert2shp)
                    Convert2Shapefile(fs, t3.Text, id.CLIENTE_NOME, id.FAZENDA_NOME, id.TALHAO_NOME);
                }
                else
                {
                  // Marks that at least one selected layer produced nothing.
                  _anyEmpty = true;
                  tree.Invoke(new Action(() =>
                  {
                    t3.ForeColor = Color.Red;
                    tree.Update();
                  }
                  ));
                  lbStatus.Text = I18n.TXT("@Adapt_lbStatus_Vazio");
                  statusStrip.Update();
                }
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Groups entries by client and farm ID, taking display names from the group's first entry.
    /// Nodes are matched by name, so two IDs with the same name share one node. Each IDS is
    /// appended to its field node's Tag list. Its position there is the index that layer nodes
    /// later store. For example, two entries with the same field name under one farm give one node
    /// whose list holds both, at 0 and 1.
    /// </summary>
    private void PreencheNodes(List<ADAPT.IDS> cardContents)
    {
      //Exibe na tela info de CLIENTE ou FAZENDA ou TALHAO de campo vazio no ADAPT, ex.:
      //CLIENTE --> FAZENDA --> TALHAO
      var a1 = cardContents.GroupBy(x => new { x.CLIENTE_ID, x.FAZENDA_ID }).ToList();
      foreach (var b in a1)
      {
        TreeNode tn1 = tree.Nodes.Find(b.ToList()[0].CLIENTE_NOME ?? I18n.TXT("@Adapt_CLIENTE"), false).Length == 0 ? tree.Nodes.Add(b.ToList()[0].CLIENTE_NOME ?? I18n.TXT("@Adapt_CLIENTE"), b.ToList()[0].CLIENTE_NOME ?? I18n.TXT("@Adapt_CLIENTE")) : tree.Nodes.Find(b.ToList()[0].CLIENTE_NOME ?? I18n.TXT("@Adapt_CLIENTE"), false)[0];
        TreeNode tn2 = tn1.Nodes.Find(b.ToList()[0].FAZENDA_NOME ?? I18n.TXT("@Adapt_FAZENDA"), false).Length == 0 ? tn1.Nodes.Add(b.ToList()[0].FAZENDA_NOME ?? I18n.TXT("@Adapt_FAZENDA"), b.ToList()[0].FAZENDA_NOME ?? I18n.TXT("@Adapt_FAZENDA")) : tn1.Nodes.Find(b.ToList()[0].FAZENDA_NOME ?? I18n.TXT("@Adapt_FAZENDA"), false)[0];
        tn1.Expand();
        foreach (var c in b)
        {
          TreeNode tn3 = tn2.Nodes.Find(c.TALHAO_NOME ?? I18n.TXT("@Adapt_TALHAO"), false).Length == 0 ? tn2.Nodes.Add(c.TALHAO_NOME ?? I18n.TXT("@Adapt_TALHAO"), c.TALHAO_NOME ?? I18n.TXT("@Adapt_TALHAO")) : tn2.Nodes.Find(c.TALHAO_NOME ?? I18n.TXT("@Adapt_TALHAO"), false)[0];
          tn2.Expand();
          if (tn3.Tag == null)
            tn3.Tag = new List<ADAPT.IDS> { c };
          else
            ((List<ADAPT.IDS>)tn3.Tag).Add(c);
        }
      }
    }

    /// <summary>
    /// Extrai nome das camadas nos arquivos XML's do ADAPT\iSOxml
    /// </summary>
    private void FieldNodeExpandAdapt(TreeViewCancelEventArgs e)
    {
      // Runs before a node expands and fills a field node's layer children only on its first
      // expansion.
      try
      {
        Cursor = Cursors.WaitCursor;
        lbStatus.Text = I18n.TXT("@Adapt_lbStatus_Analisar") + "...";
        statusStrip.Update();
        // Level 2 is the field level, counting roots as level 0.
        if (e.Node.Level != 2) return;
        // Once the placeholder is replaced, the first child's text no longer matches, so later
        // expansions return here.
        if (e.Node.Nodes[0].Text != _charTemp) return;
        var _cards = (ADAPT)_impInstance;
        // Removes the placeholder before the real layers are added.
        e.Node.Nodes.Clear();
        var _idCards = (List<ADAPT.IDS>)e.Node.Tag;
        for (int i = 0; i < _idCards.Count; i++)
        {
          ADAPT.IDS id = _idCards[i];
          // Fills the entry's boundary, guidance, flag and operation collections, which the checks
          // below read.
          _cards.ListFieldContents(id);
          if (id.LIMITES != null)
          {
            var s = ADAPT.NomeAmigavel("Boundary");
            string nome = s;
            int x = 1;
            // Node keys must be unique among siblings, so a number is appended: with "Boundary"
            // taken, the next is "Boundary 1", then "Boundary 2".
            while (e.Node.Nodes.ContainsKey(nome))
            {
              nome = s + " " + (x++);
            }
            // The index i links this layer back to its IDS entry for ReadAdapt.
            e.Node.Nodes.Add(nome, nome).Tag = i;
          }
          if (id.GUIDANCES != null)
          {
            foreach (var gd in id.GUIDANCES)
            {
              string s = "(" + gd.TIPO + ") " + gd.NOME;
              string nome = s;
              int x = 1;
              while (e.Node.Nodes.ContainsKey(nome))
              {
                nome = s + " " + (x++);
              }
              e.Node.Nodes.Add(nome, nome).Tag = i;
            }
          }
          if (id.FLAGS != null)
          {
            foreach (var fl in id.FLAGS)
            {
              string nomeTela = fl.NOME_TELA;
              string s = nomeTela;
              int x = 1;
              while (e.Node.Nodes.ContainsKey(nomeTela))
              {
                nomeTela = s + " " + (x++);
              }
              e.Node.Nodes.Add(nomeTela, nomeTela).Tag = i;
            }
          }
          if (id.OPERACOES != null)
          {
            foreach (var oc in id.OPERACOES)
            {
              string nomeTela = string.Empty;
              // A count of -1 shows the name alone. Otherwise the count is appended, for example
              // 12345 becomes "(12,345 pts)", with separators from the current culture.
              if (oc.PONTOS == -1)
                nomeTela = oc.NOME_TELA;
              else
              {
                string formattedQtt = $"{oc.PONTOS,0:N0}";
                nomeTela = oc.NOME_TELA + "   (" + formattedQtt + " pts)";
              }
              string s = nomeTela;
              int x = 1;
              while (e.Node.Nodes.ContainsKey(nomeTela))
              {
                nomeTela = s + " " + (x++);
              }
              e.Node.Nodes.Add(nomeTela, nomeTela).Tag = i;
            }
          }
        }
      }
      catch (Exception erro)
      {
        // On error the message replaces the status text and the cursor is restored.
        lbStatus.Text = erro.Message;
        Cursor = Cursors.Default;
        return;
      }
      lbStatus.Text = "";
      Cursor = Cursors.Default;
    }

    /// <summary>
    /// Checks the folder is a CN1 folder, loads plugins and reads the folder. Only when entries
    /// were found does it fill the tree and keep the reader in _impInstance for later expansion and
    /// extraction.
    /// </summary>
    private void PopulateCN1_ADAPT(string selectedFolder)
    {
      ADAPT _cards = new ADAPT(selectedFolder, this.EPSG_PROJ);
      if (_cards.IsCN1Folder(selectedFolder))
      {
        _cards.CarregaPlugins();
        var a = _cards._tipoGS;
        tree.Enabled = true;
        lbStatus.Text = I18n.TXT("@Adapt_lbStatus_Analisar") + "...";
        statusStrip.Update();
        _cards.ImportStream(); //Lê os dados da pasta
        if (_cards._CardContents.Count > 0)
        {
          PreencheNodes(_cards._CardContents); //Preenche treeview 
          LimpaNodesVazios(tree);
          // Runs after empty nodes are pruned, before the tree is expanded.
          AddTempNode();
          this._impInstance = _cards;
          tree.ExpandAll();
          tree.Nodes[0].EnsureVisible();
        }
      }
      else
      {
        lbStatus.Text = I18n.TXT("@InvalidFolder");
        statusStrip.Update();
      }
    }

    /// <summary>
    /// Same flow as PopulateCN1_ADAPT, gated on an ISO folder check.
    /// </summary>
    private void PopulateISOXML(string selectedFolder)
    {
      ADAPT _cards = new ADAPT(selectedFolder, this.EPSG_PROJ);
      if (_cards.IsISOFolder(selectedFolder))
      {
        _cards.CarregaPlugins();
        var a = _cards._tipoGS;
        tree.Enabled = true;
        lbStatus.Text = I18n.TXT("@Adapt_lbStatus_Analisar") + "...";
        statusStrip.Update();
        _cards.ImportStream(); //Lê os dados da pasta
        if (_cards._CardContents.Count > 0)
        {
          PreencheNodes(_cards._CardContents); //Preenche treeview 
          LimpaNodesVazios(tree);
          AddTempNode();
          this._impInstance = _cards;
          tree.ExpandAll();
          tree.Nodes[0].EnsureVisible();
        }
      }
      else
      {
        lbStatus.Text = I18n.TXT("@InvalidFolder");
        statusStrip.Update();
      }
    }

    /// <summary>
    /// Skips any folder check and forces the Precision Planting format.
    /// </summary>
    private void PopulatePP(string selectedFolder)
    {
      ADAPT _cards = new ADAPT(selectedFolder, this.EPSG_PROJ);
      _cards._tipoGS = ADAPT.PluginFormat.Precision_Planting;
      var a = _cards._tipoGS;
      _cards.CarregaPlugins();
      tree.Enabled = true;
      lbStatus.Text = I18n.TXT("@Adapt_lbStatus_Analisar") + "...";
      statusStrip.Update();
      //No caso da Precision Planting, as entidades (Field, PassData, etc) ficam dentro de cada arquivo .2020

      //Alterar folder do ADAPT_Card
      string selectedFolderBackup = _cards.selectedFolder;
      // Each .2020 file is copied alone into a new temporary folder, and ImportStream reads that
      // folder. The entry count is checked once, after all files are read.
      string[] arquivos2020 = Directory.GetFiles(selectedFolder, "*.2020", SearchOption.AllDirectories);
      for (int i = 0; i < arquivos2020.Length; i++)
      {
        // A new GUID gives each file its own folder, so copies of same-named files never collide.
        string folder2020 = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        Directory.CreateDirectory(folder2020);
        string file2020temp = Path.Combine(folder2020, new FileInfo(arquivos2020[i]).Name);
        File.Copy(arquivos2020[i], file2020temp);
        _cards.selectedFolder = folder2020;
        _cards.ImportStream(); //Lê os dados da pasta                  
        // Cleanup failures are ignored so that one locked file does not stop the loop.
        try
        {
          File.Delete(file2020temp);
          Directory.Delete(folder2020);
        }
        catch { }
      }
      // Restores the user's folder after the loop left it pointing at the last temporary folder.
      _cards.selectedFolder = selectedFolderBackup;
      if (_cards._CardContents.Count > 0)
      {
        PreencheNodes(_cards._CardContents); //Preenche treeview 
        LimpaNodesVazios(tree);
        AddTempNode();
        this._impInstance = _cards;
        tree.ExpandAll();
        tree.Nodes[0].EnsureVisible();
      }
    }

    /// <summary>
    /// Same flow as PopulateCN1_ADAPT, gated on a FieldView folder check.
    /// </summary>
    private void PopulateFieldView(string selectedFolder)
    {
      ADAPT _cards = new ADAPT(selectedFolder, this.EPSG_PROJ);
      if (_cards.IsFieldViewFolder(selectedFolder))
      {
        var a = _cards._tipoGS;
        _cards.CarregaPlugins();
        tree.Enabled = true;
        lbStatus.Text = I18n.TXT("@Adapt_lbStatus_Analisar") + "...";
        statusStrip.Update();
        _cards.ImportStream(); //Lê os dados da pasta
        if (_cards._CardContents.Count > 0)
        {
          PreencheNodes(_cards._CardContents); //Preenche treeview 
          LimpaNodesVazios(tree);
          AddTempNode();
          this._impInstance = _cards;
          tree.ExpandAll();
          tree.Nodes[0].EnsureVisible();
        }
      }
      else
      {
        lbStatus.Text = I18n.TXT("@InvalidFolder");
        statusStrip.Update();
      }
    }

    #endregion
  }
}
