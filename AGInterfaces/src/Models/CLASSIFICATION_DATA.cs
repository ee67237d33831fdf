/*
 * Reads a JSON file of classified map objects and turns them into Field records. ToLFields
 * deserializes the whole file into APObjects. It groups the objects by client, farm and field, and
 * then by type code, to build each field's boundaries, headlands, AB lines, AB curves, adaptive
 * curves and flags. Polygon types drop a repeated trailing point and skip shapes with fewer than
 * three points. Names fall back from the object's group to a translated text and then to a fixed
 * text, and area, length and heading come from PointExtension.
 */
using AGK_Translation_Loader;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Teltano.FieldData;

namespace AGInterfaces.Models
{
	/// <summary>
	/// Data used to build the field geometries
	/// </summary>
	public class CLASSIFICATION_DATA
	{
		/// <summary>
		/// Every object in the file, for all clients, farms and fields together; it starts empty,
		/// so a file lacking this key still gives an empty result.
		/// </summary>
		public List<APObject> APObjects = new List<APObject>();

		/// <summary>
		/// Converts an AG File CLASSIFICATION_DATA to a list of Fields
		/// </summary>
		/// <param name="AGMFILE">Ag File with Classification Data (normally at the project root)</param>
		/// <returns></returns>
		public static List<Field> ToLFields( string AGMFILE )
		{
			// Stays null for a missing file or a file that deserializes to nothing, so callers can
			// tell those cases from a file with no objects, which returns an empty list.
			List<Field> _l_fields = null;


			if( !File.Exists( AGMFILE ) )
			{
				return _l_fields;
			}

			//Deserializa o objeto
			CLASSIFICATION_DATA cData = JsonConvert.DeserializeObject<CLASSIFICATION_DATA>( System.IO.File.ReadAllText( AGMFILE ) );

			if( cData == null )
			{
				return _l_fields;
			}

			_l_fields = new List<Field>( );


			// Grouping on an anonymous type compares Client, Farm and Field by value, so objects
			// sharing all three land in one field; a difference in any one, even in letter case,
			// starts a new field.
			var _fs = cData.APObjects.GroupBy( x => new
			{
				x.Client,
				x.Farm,
				x.Field
			} ).ToList();

			// Each group becomes exactly one Field, even when none of its objects has a recognised
			// type, in which case all its lists stay empty.
			foreach( var _f in _fs )
			{
				//Objetos
				List<Boundary> _l_boundaries = new List<Boundary>( );
				List<Headland> _l_headlands = new List<Headland>( );
				List<ABLine> _l_ablines = new List<ABLine>( );
				List<ABCurve> _l_abcurves = new List<ABCurve>( );
				List<AdaptiveCurve> _l_acurves = new List<AdaptiveCurve>( );
				List<Flag> _l_flags = new List<Flag>( );

				//Percorre todos os objetos que estão no Campo
				foreach( var _o in _f.GroupBy( x => x.Type ).OrderByDescending( x => x.Key.ToUpperInvariant( ) == "BEX" )
					.ThenByDescending( x => x.Key.ToUpperInvariant( ) == "HBE" )
					.ThenByDescending( x => x.Key.ToUpperInvariant( ) == "BIN" )
					.ThenByDescending( x => x.Key.ToUpperInvariant( ) == "BIP" )
					.ThenByDescending( x => x.Key.ToUpperInvariant( ) == "HBI" )
					.ThenByDescending( x => x.Key.ToUpperInvariant( ) == "LAB" )
					.ThenByDescending( x => x.Key.ToUpperInvariant( ) == "CAB" )
					.ThenByDescending( x => x.Key.ToUpperInvariant( ) == "ADA" )
					.ToList() )
				{
					// The descending sorts on true/false put the known codes first in the order
					// BEX, HBE, BIN, BIP, HBI, LAB, CAB, ADA, with FLG and any other code after
					// them. Hence external boundaries precede obstacles and passable internal ones
					// in the boundary list, and external headlands precede internal ones. Codes
					// match regardless of case, and an unknown code is skipped.
					switch( _o.Key.ToUpperInvariant( ) )
					{
						case "BEX":	//Limite Externo
							foreach( APObject _c in _o )
							{
								// Polygons need at least three points; shorter ones are dropped
								// without notice.
								if( _c.Coords.Count > 2 )
								{
									Point _lpa = _c.Coords.LastOrDefault( );
									Point _lpb = _c.Coords[_c.Coords.Count - 2];

									// A repeated final point is removed from the object's own list
									// before the area is computed, e.g. [A, B, C, C] becomes [A,
									// B, C]; only one duplicate goes, and a last point equal to
									// the first is kept.
									if( ( _lpa.X == _lpb.X ) && ( _lpa.Y == _lpb.Y ) )
									{
										_c.Coords.RemoveAt( _c.Coords.Count - 1 );
									}

									string aName = _c.Group;

									// Name order: the object's Group, then the translation, then a
									// fixed text when the translation is empty.
									if( String.IsNullOrEmpty( aName ) )
									{
										aName = I18n.TXT( "@BOUNDARIES" );
										if( String.IsNullOrEmpty( aName ) )
										{
											aName = "Limites Ext.";
										}
									}

									Boundary _b = new Boundary( )
									{
										Points = _c.Coords,
										Area = PointExtension.Area( _c.Coords ),
										Name = aName,
										Type = Boundary.BoundaryType.External,
										Rate = _c.Rate
									};

									_l_boundaries.Add( _b );
								}
							}
							break;

						case "BIN":	//Obstaculo 
							foreach( APObject _c in _o )
							{
								if( _c.Coords.Count > 2 )
								{
									Point _lpa = _c.Coords.LastOrDefault( );
									Point _lpb = _c.Coords[_c.Coords.Count - 2];

									if( ( _lpa.X == _lpb.X ) && ( _lpa.Y == _lpb.Y ) )
									{
										_c.Coords.RemoveAt( _c.Coords.Count - 1 );
									}

									string aName = _c.Group;

									if( String.IsNullOrEmpty( aName ) )
									{
										aName = I18n.TXT( "@OBSTACLES" );
										// Only a translation containing '/' is used, and its first
										// part names obstacles; a translation without '/' falls
										// back to the fixed text. With "X/Y", obstacles get "X"
										// and BIP boundaries get "Y".
										if( !String.IsNullOrEmpty( aName ) && aName.Contains( "/" ) )
										{
											aName = aName.Split( '/' )[0];
										}
										else
										{
											aName = "Obstáculos";
										}
									}

									// Obstacles are internal and not passable; BIP boundaries
									// below differ only in being passable and in taking the part
									// after the slash.
									Boundary _b = new Boundary( )
									{
										Points = _c.Coords,
										Area = PointExtension.Area( _c.Coords ),
										Name = aName,
										Type = Boundary.BoundaryType.Internal,
										Passable = false,
										Rate = _c.Rate
									};

									_l_boundaries.Add( _b );
								}
							}
							break;

						case "BIP":	//Limite Interno 
							foreach( APObject _c in _o )
							{
								if( _c.Coords.Count > 2 )
								{
									Point _lpa = _c.Coords.LastOrDefault( );
									Point _lpb = _c.Coords[_c.Coords.Count - 2];

									if( ( _lpa.X == _lpb.X ) && ( _lpa.Y == _lpb.Y ) )
									{
										_c.Coords.RemoveAt( _c.Coords.Count - 1 );
									}

									string aName = _c.Group;

									if( String.IsNullOrEmpty( aName ) )
									{
										aName = I18n.TXT( "@OBSTACLES" );
										if( !String.IsNullOrEmpty( aName ) && aName.Contains( "/" ) )
										{
											aName = aName.Split( '/' )[1];
										}
										else
										{
											aName = "Lim. Int.";
										}
									}

									Boundary _b = new Boundary( )
									{
										Points = _c.Coords,
										Area = PointExtension.Area( _c.Coords ),
										Name = aName,
										Type = Boundary.BoundaryType.Internal,
										Passable = true,
										Rate = _c.Rate
									};

									_l_boundaries.Add( _b );
								}
							}
							break;

						case "HBE":	//Cabeceira Externa
							foreach( APObject _c in _o )
							{
								if( _c.Coords.Count > 2 )
								{
									Point _lpa = _c.Coords.LastOrDefault( );
									Point _lpb = _c.Coords[_c.Coords.Count - 2];

									if( ( _lpa.X == _lpb.X ) && ( _lpa.Y == _lpb.Y ) )
									{
										_c.Coords.RemoveAt( _c.Coords.Count - 1 );
									}

									string aName = _c.Group;

									if( String.IsNullOrEmpty( aName ) )
									{
										aName = I18n.TXT( "@EXTHEADLAND" );
										if( String.IsNullOrEmpty( aName ) )
										{
											aName = "Cabeceiras. Ext.";
										}
									}

									// Headlands keep the points and rate but get no area.
									Headland _h = new Headland( )
									{
										Points = _c.Coords,
										Name = aName,
										Type = Boundary.BoundaryType.External,
										Rate = _c.Rate
									};

									_l_headlands.Add( _h );
								}
							}
							break;

						case "HBI":	//Cabeceira Interna
							foreach( APObject _c in _o )
							{
								if( _c.Coords.Count > 2 )
								{
									Point _lpa = _c.Coords.LastOrDefault( );
									Point _lpb = _c.Coords[_c.Coords.Count - 2];

									if( ( _lpa.X == _lpb.X ) && ( _lpa.Y == _lpb.Y ) )
									{
										_c.Coords.RemoveAt( _c.Coords.Count - 1 );
									}

									string aName = _c.Group;

									if( String.IsNullOrEmpty( aName ) )
									{
										aName = I18n.TXT( "@INTHEADLANDS" );
										if( String.IsNullOrEmpty( aName ) )
										{
											aName = "Cabeceiras. Int.";
										}
									}

									Headland _h = new Headland( )
									{
										Points = _c.Coords,
										Name = aName,
										Type = Boundary.BoundaryType.Internal,
										Rate = _c.Rate
									};

									_l_headlands.Add( _h );
								}
							}
							break;

						case "LAB":	//Linha AB
							foreach( APObject _c in _o )
							{
								string aName = _c.Group;
								if( String.IsNullOrEmpty( aName ) )
								{
									aName = I18n.TXT( "@ABLINES" );
									if( String.IsNullOrEmpty( aName ) )
									{
										aName = "Linhas AB";
									}
								}
								// The line runs from the first to the second coordinate, while
								// Length is taken over all coordinates.
								Point _pa = _c.Coords[0];
								Point _pb = _c.Coords[1];

								ABLine _l = new ABLine( )
								{
									A = _pa,
									B = _pb,
									Length = PointExtension.Length( _c.Coords ),
									Name = aName,
									Heading = PointExtension.Heading( _pa, _pb ),
								};

								_l_ablines.Add( _l );
							}
							break;

						case "CAB":	//Linha AB Curva
							foreach( APObject _c in _o )
							{
								string aName = _c.Group;
								if( String.IsNullOrEmpty( aName ) )
								{
									aName = I18n.TXT( "@ABCURVES" );
									if( String.IsNullOrEmpty( aName ) )
									{
										aName = "Curvas AB";
									}
								}
								// A curve's heading is taken from its first point straight to its
								// last, ignoring the path between.
								ABCurve _a = new ABCurve( )
								{
									Points = _c.Coords,
									Length = PointExtension.Length( _c.Coords ),
									Name = aName,
									Heading = PointExtension.Heading( _c.Coords.FirstOrDefault( ),
										_c.Coords.LastOrDefault( ) ),
								};

								_l_abcurves.Add( _a );
							}
							break;
						case "ADA":

							// Starts at -1 and is raised before each group, so the first group is
							// numbered 0.
							int contAda = -1;	//this is supposed to be a group nr when working with non ag group

							//Try to get adaptive group number checking Name(Group)
							var _gAdaptNameGp = _o.GroupBy( x => x.Group ).OrderBy( x => x.Key ).ToList();

							//Try to get adaptive group number checking AgName(GroupNr)
							var _gAdaptNameGpNr = _o.GroupBy( x => x.GroupNr ).OrderBy( x => x.Key ).ToList();

							var _ggroup = new List<IGrouping<string, APObject>>();

							// GroupNr grouping is preferred; Group is used only when GroupNr puts
							// everything in one group but Group splits it. Example: GroupNr all
							// "1" with Groups "L" and "R" gives curve groups "0" and "1"; with
							// GroupNr "1" and "2" that split is kept whatever Group says.
							if ( _gAdaptNameGpNr?.Count == 1 && _gAdaptNameGp?.Count > 1 )
							{
								_ggroup = _gAdaptNameGp;
							}
							else
							{
								_ggroup = _gAdaptNameGpNr;
							}

							// Groups are numbered in ascending key order, so a curve's number
							// follows the sorted keys, not the order in the file.
							foreach ( var _gCurve in _ggroup )
							{
								contAda++;
								//Percorre os grupos referentes as Adaptivas
								foreach( APObject _c in _gCurve )
								{
									string aName = _c.Group;

									if( String.IsNullOrEmpty( aName ) )
									{
										// Adaptive curves fall back to a fixed name with no
										// translation lookup.
										aName = "CURVA";
									}

									// Every curve in the same group shares this number as its
									// Group text.
									string aGroup = contAda.ToString();

									AdaptiveCurve _a = new AdaptiveCurve( )
									{
										Points = _c.Coords,
										Length = PointExtension.Length( _c.Coords ),
										Name = aName,
										Group = aGroup
									};

									_l_acurves.Add( _a );
								}
							}

							break;
						case "FLG":	//Flags
							foreach( APObject _c in _o )
							{
								string aName = _c.Group;
								if( String.IsNullOrEmpty( aName ) )
								{
									aName = I18n.TXT( "@FLAGS" );
									if( String.IsNullOrEmpty( aName ) )
									{
										aName = "Flags";
									}
								}

								// A flag keeps only its first coordinate.
								Flag _flag = new Flag( )
								{
									Point = _c.Coords[0],
									Name = aName,
								};

								_l_flags.Add( _flag );
							}

							break;
					}
				}

				//Monta o campo
				_l_fields.Add( new Field( )
				{
					ClientName = _f.Key.Client,
					FarmName = _f.Key.Farm,
					FieldName = _f.Key.Field,
					ABCurves = _l_abcurves,
					ABLines = _l_ablines,
					Adaptives = _l_acurves,
					Boundaries = _l_boundaries,
					Headlands = _l_headlands,
					Flags = _l_flags
				} );
			}

			// Fields come out in the order in which their client, farm and field first appear in
			// the file.
			return _l_fields;
		}

		/// <summary>
		/// One classified object as read from the JSON; Type selects what it becomes and Group
		/// doubles as its display name.
		/// </summary>
		public class APObject
		{
			public string Code;
			public string Client;
			public string Farm;
			public string Field;
			public string Type;
			public string Group;
			public string GroupNr;
			/// <summary>
			/// Optional rate, passed on only to boundaries and headlands.
			/// </summary>
			public double? Rate;
			public List<Point> Coords;
		}
	}
}
