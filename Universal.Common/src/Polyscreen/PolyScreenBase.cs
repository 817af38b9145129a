/*
 * Holds a catalogue of multi-camera screen layouts and looks them up by index, by name or by an
 * XML node's Type attribute. Each layout is a grid of SquarerX by SquarerY cells, split into
 * rectangular units given as cell edges. Indices cover the static table first and then the dynamic
 * array, so with the 25 static entries the first dynamic layout is index 25. Lookups that find
 * nothing fall back to index 15, the 16-camera grid. PrepareGeometry flattens every layout into
 * parallel arrays plus a packed L,T,R,B list, passes them to avc_dec.InitializeGraphics and sets
 * the Ready event only on success; GetPolyScreenTypeByNode waits on that event when a name is
 * missing.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using GalvoRia.Realtime.BaseTypes.Structs;
using System.Threading;
using Universal.Common.Base;

namespace Universal.Common.Polyscreen
{
  public class PolyScreenBase
  {
    /// <summary>
    /// Recomputed on every read from the current lengths of both arrays, so assigning a new
    /// DynamicPolyScreenDescriptors array changes the count at once. With the 25 static entries and
    /// the empty dynamic array, it is 25.
    /// </summary>
    public static int TotalPolyScreenDescriptorCount { get { return StaticPolyScreenDescriptors.Length + DynamicPolyScreenDescriptors.Length; } }

    /// <summary>
    /// Maps one combined index onto the two arrays: values below the static length address the
    /// static table directly, and the rest are shifted down by that length into the dynamic array.
    /// Example with 25 static and 2 dynamic entries: 26 becomes 1 and returns the second dynamic
    /// layout, while 27 is past both and returns the 16-camera layout. A negative index passes the
    /// first test and the array access throws IndexOutOfRangeException.
    /// </summary>
    public static PolyScreenDescriptor GetPolyScreenDescriptorByIndex(int pType)
    {
      if (pType < StaticPolyScreenDescriptors.Length)
      {
        return StaticPolyScreenDescriptors[pType];
      }

      // After this subtraction pType is a position in the dynamic array; an index equal to the
      // total count lands exactly at its Length and so takes the fallback.
      pType -= StaticPolyScreenDescriptors.Length;
      if (pType < DynamicPolyScreenDescriptors.Length)
      {
        return DynamicPolyScreenDescriptors[pType];
      }

      // Any index past both arrays gets the 16-camera layout instead of an exception, so callers
      // cannot tell a bad index from a real request for that layout.
      return StaticPolyScreenDescriptors[PolyScreen16CamersIndex];
    }
    /// <summary>
    /// Scans static entries and then dynamic ones with ordinal string equality and returns the
    /// first match. If two layouts share a name, the lower index wins. An unknown name gets the
    /// 16-camera layout rather than null or an error.
    /// </summary>
    public static PolyScreenDescriptor GetPolyScreenDescriptorByName(string Name)
    {
      // The bound is re-read on every pass, so the loop uses whatever arrays are assigned while it
      // runs.
      for (int i = 0; i < TotalPolyScreenDescriptorCount; i++)
      {
        PolyScreenDescriptor psd = GetPolyScreenDescriptorByIndex(i);
        if (psd.Name == Name)
          return psd;
      }
      return StaticPolyScreenDescriptors[PolyScreen16CamersIndex];
    }
    /// <summary>
    /// Returns the combined index of the layout named by the node's Type attribute. It does not
    /// return the descriptor. A node with no Type attribute makes Attributes["Type"] null, and
    /// reading Value then throws NullReferenceException.
    /// </summary>
    public static int GetPolyScreenTypeByNode(XmlNode fnode)
    {
      string pName = fnode.Attributes["Type"].Value;
      // The count is captured before the search so the code can later tell whether layouts were
      // added while it waited.
      int c = TotalPolyScreenDescriptorCount;
        
      // First match wins, as in the lookup by name, so duplicate names resolve to the lowest
      // index.
      for (int i = 0; i < TotalPolyScreenDescriptorCount; i++)
        if (GetPolyScreenDescriptorByIndex(i).Name == pName)
            return i;

      // Blocks until PrepareGeometry has set Ready. If geometry preparation never succeeds, the
      // calling thread waits here indefinitely. Once the event is set it stays set, so later
      // misses pass straight through.
      Ready.WaitOne();


      // If the total is still the one seen before waiting, no new layouts can hold the name, and
      // the 16-camera index is returned. If the total changed, the search runs again on the new
      // arrays. That retry waits on Ready again, which returns at once because the event is
      // already set.
      if (c == TotalPolyScreenDescriptorCount)
          return PolyScreen16CamersIndex;
      else
          return GetPolyScreenTypeByNode(fnode);
    }
    /// <summary>
    /// Builds a display label. For static layouts it is the frame count plus a Russian word for
    /// camera, whose form depends on the count; for dynamic layouts it is the descriptor's Name.
    /// pType only selects the branch; the count and the name come from pd, so both arguments must
    /// refer to the same layout.
    /// </summary>
    public static string GetFullName(int pType, PolyScreenDescriptor pd)
    {
      if (pType < StaticPolyScreenDescriptors.Length)
      {
        // The default form is used for 0, for 5 to 9 and for every count from 10 to 19. Those are
        // the counts whose tens digit is 1, which the test below skips.
        string fn = " камер";
        // Trace: 1 has tens 0 and ones 1, so it gets the first special form. 24 has tens 2 and
        // ones 4, so it gets the second special form. 13 has tens 1, so the switch is skipped and
        // the default stays. 20 has ones 0, which no case matches, so it keeps the default.
        if (pd.FrameCount / 10 != 1)
          switch (pd.FrameCount % 10)
          {
            case 1: fn = " камера"; break;
            case 2:
            case 3:
            case 4: fn = " камеры"; break;
          }
        return pd.FrameCount.ToString() + fn;
      }

      return pd.Name;
    }

    #region Preparing geometry
    /// <summary>
    /// Built-in layouts. An entry's position here is its combined index, so inserting or removing
    /// an entry before position 15 moves the 16-camera layout away from PolyScreen16CamersIndex. It
    /// also moves every dynamic index, which starts at this array's Length. Each Units array needs
    /// at least FrameCount entries, because PrepareGeometry reads Units[0] through
    /// Units[FrameCount-1]. Unit coordinates are cell edges within the SquarerX by SquarerY grid.
    /// </summary>
    public static PolyScreenDescriptor[] StaticPolyScreenDescriptors =
    new PolyScreenDescriptor[]
    {
      new PolyScreenDescriptor()
      {
         // Edges are cell boundaries, so a unit's width is R minus L and its height is B minus T.
         // Here L=0,R=1 and T=0,B=1 fill the whole 1 by 1 grid. In the 4-camera entry,
         // L=1,T=0,R=2,B=1 is the top-right cell of the 2 by 2 grid.
         Name="PolyScreen1Camers",
                        FrameCount = 1,
                        SquarerX = 1,
                        SquarerY = 1,
                        Units = new PolyScreenUnit[]
                                {
                                    new PolyScreenUnit(){L=0,T=0,R=1,B=1},
                                }
      },
      new PolyScreenDescriptor()
                    {
                        Name="PolyScreen4Camers",
                        FrameCount = 4,
                        SquarerX = 2,
                        SquarerY = 2,
                        Units = new PolyScreenUnit[]
                                {
                                    new PolyScreenUnit(){L=0,T=0,R=1,B=1},
                                    new PolyScreenUnit(){L=1,T=0,R=2,B=1},
                                    new PolyScreenUnit(){L=0,T=1,R=1,B=2},
                                    new PolyScreenUnit(){L=1,T=1,R=2,B=2},
                                }
                    },
                    new PolyScreenDescriptor()
                    {
                        Name="PolyScreen7Camers1",
                        FrameCount = 7,
                        SquarerX = 4,
                        SquarerY = 4,
                        Units = new PolyScreenUnit[]
                                {
                                    new PolyScreenUnit(){L=0,T=0,R=2,B=2},
                                    new PolyScreenUnit(){L=2,T=0,R=4,B=2},
                                    new PolyScreenUnit(){L=0,T=2,R=2,B=4},
                                    new PolyScreenUnit(){L=2,T=2,R=3,B=3},
                                    new PolyScreenUnit(){L=3,T=2,R=4,B=3},
                                    new PolyScreenUnit(){L=2,T=3,R=3,B=4},
                                    new PolyScreenUnit(){L=3,T=3,R=4,B=4},
                                }
                    },
                    new PolyScreenDescriptor()
                    {
                        Name="PolyScreen7Camers2",
                        FrameCount = 7,
                        SquarerX = 4,
                        SquarerY = 4,
                        Units = new PolyScreenUnit[]
                                {
                                    new PolyScreenUnit(){L=0,T=0,R=2,B=2},
                                    new PolyScreenUnit(){L=2,T=0,R=4,B=2},
                                    new PolyScreenUnit(){L=0,T=2,R=1,B=3},
                                    new PolyScreenUnit(){L=1,T=2,R=2,B=3},
                                    new PolyScreenUnit(){L=0,T=3,R=1,B=4},
                                    new PolyScreenUnit(){L=1,T=3,R=2,B=4},
                                    new PolyScreenUnit(){L=2,T=2,R=4,B=4},    
                                }
                    },
                    new PolyScreenDescriptor()
                    {
                        Name="PolyScreen7Camers3",
                        FrameCount = 7,
                        SquarerX = 4,
                        SquarerY = 4,
                        Units = new PolyScreenUnit[]
                                {
                                    new PolyScreenUnit(){L=0,T=0,R=1,B=1},
                                    new PolyScreenUnit(){L=1,T=0,R=2,B=1},
                                    new PolyScreenUnit(){L=0,T=1,R=1,B=2},
                                    new PolyScreenUnit(){L=1,T=1,R=2,B=2},
                                    new PolyScreenUnit(){L=2,T=0,R=4,B=2},
                                    new PolyScreenUnit(){L=0,T=2,R=2,B=4},    
                                    new PolyScreenUnit(){L=2,T=2,R=4,B=4},    
                                }
                    },
                    new PolyScreenDescriptor()
                    {
                        Name="PolyScreen7Camers4",
                        FrameCount = 7,
                        SquarerX = 4,
                        SquarerY = 4,
                        Units = new PolyScreenUnit[]
                                {
                                    new PolyScreenUnit(){L=0,T=0,R=2,B=2},
                                    new PolyScreenUnit(){L=2,T=0,R=3,B=1},
                                    new PolyScreenUnit(){L=3,T=0,R=4,B=1},
                                    new PolyScreenUnit(){L=2,T=1,R=3,B=2},
                                    new PolyScreenUnit(){L=3,T=1,R=4,B=2},
                                    new PolyScreenUnit(){L=0,T=2,R=2,B=4},    
                                    new PolyScreenUnit(){L=2,T=2,R=4,B=4},    
                                }
                    },
                    new PolyScreenDescriptor()
                    {
                        Name="PolyScreen10Camers1",
                        FrameCount = 10,
                        SquarerX = 4,
                        SquarerY = 4,
                        Units = new PolyScreenUnit[]
                                {
                                    new PolyScreenUnit(){L=0,T=0,R=2,B=2},
                                    new PolyScreenUnit(){L=2,T=0,R=4,B=2},
                                    new PolyScreenUnit(){L=0,T=2,R=1,B=3},
                                    new PolyScreenUnit(){L=1,T=2,R=2,B=3},
                                    new PolyScreenUnit(){L=0,T=3,R=1,B=4},
                                    new PolyScreenUnit(){L=1,T=3,R=2,B=4},
                                    new PolyScreenUnit(){L=2,T=2,R=3,B=3},
                                    new PolyScreenUnit(){L=3,T=2,R=4,B=3},
                                    new PolyScreenUnit(){L=2,T=3,R=3,B=4},    
                                    new PolyScreenUnit(){L=3,T=3,R=4,B=4},    
                                }
                    },
                    new PolyScreenDescriptor()
                    {
                        Name="PolyScreen10Camers2",
                        FrameCount = 10,
                        SquarerX = 4,
                        SquarerY = 4,
                        Units = new PolyScreenUnit[]
                                {
                                    new PolyScreenUnit(){L=0,T=0,R=1,B=1}, 
                                    new PolyScreenUnit(){L=1,T=0,R=2,B=1},
                                    new PolyScreenUnit(){L=0,T=1,R=1,B=2},
                                    new PolyScreenUnit(){L=1,T=1,R=2,B=2},
                                    new PolyScreenUnit(){L=2,T=0,R=4,B=2},
                                    new PolyScreenUnit(){L=0,T=2,R=1,B=3},
                                    new PolyScreenUnit(){L=1,T=2,R=2,B=3},
                                    new PolyScreenUnit(){L=0,T=3,R=1,B=4},
                                    new PolyScreenUnit(){L=1,T=3,R=2,B=4},
                                    new PolyScreenUnit(){L=2,T=2,R=4,B=4},    
                                }
                    },
                    new PolyScreenDescriptor()
                    {
                        Name="PolyScreen10Camers3",
                        FrameCount = 10,
                        SquarerX = 4,
                        SquarerY = 4,
                        Units = new PolyScreenUnit[]
                                {
                                    new PolyScreenUnit(){L=0,T=0,R=1,B=1}, 
                                    new PolyScreenUnit(){L=1,T=0,R=2,B=1},
                                    new PolyScreenUnit(){L=0,T=1,R=1,B=2},
                                    new PolyScreenUnit(){L=1,T=1,R=2,B=2},
                                    new PolyScreenUnit(){L=2,T=0,R=3,B=1},
                                    new PolyScreenUnit(){L=3,T=0,R=4,B=1},
                                    new PolyScreenUnit(){L=2,T=1,R=3,B=2},
                                    new PolyScreenUnit(){L=3,T=1,R=4,B=2},
                                    new PolyScreenUnit(){L=0,T=2,R=2,B=4}, 
                                    new PolyScreenUnit(){L=2,T=2,R=4,B=4},    
                                }
                    },
                    new PolyScreenDescriptor()
                    {
                        Name="PolyScreen10Camers4",
                        FrameCount = 10,
                        SquarerX = 4,
                        SquarerY = 4,
                        Units = new PolyScreenUnit[]
                                {
                                    new PolyScreenUnit(){L=0,T=0,R=2,B=2},
                                    new PolyScreenUnit(){L=2,T=0,R=3,B=1},
                                    new PolyScreenUnit(){L=3,T=0,R=4,B=1},
                                    new PolyScreenUnit(){L=2,T=1,R=3,B=2},
                                    new PolyScreenUnit(){L=3,T=1,R=4,B=2},
                                    new PolyScreenUnit(){L=0,T=2,R=2,B=4},    
                                    new PolyScreenUnit(){L=2,T=2,R=3,B=3},
                                    new PolyScreenUnit(){L=3,T=2,R=4,B=3},
                                    new PolyScreenUnit(){L=2,T=3,R=3,B=4}, 
                                    new PolyScreenUnit(){L=3,T=3,R=4,B=4}, 
                                }
                    },
                    new PolyScreenDescriptor()
                    {
                        Name="PolyScreen13Camers1",
                        FrameCount = 13,
                        SquarerX = 4,
                        SquarerY = 4,
                        Units = new PolyScreenUnit[]
                                {
                                    new PolyScreenUnit(){L=0,T=0,R=2,B=2},
                                    new PolyScreenUnit(){L=2,T=0,R=3,B=1},
                                    new PolyScreenUnit(){L=3,T=0,R=4,B=1},
                                    new PolyScreenUnit(){L=2,T=1,R=3,B=2},
                                    new PolyScreenUnit(){L=3,T=1,R=4,B=2},
                                    new PolyScreenUnit(){L=0,T=2,R=1,B=3},
                                    new PolyScreenUnit(){L=1,T=2,R=2,B=3},
                                    new PolyScreenUnit(){L=0,T=3,R=1,B=4},
                                    new PolyScreenUnit(){L=1,T=3,R=2,B=4}, 
                                    new PolyScreenUnit(){L=2,T=2,R=3,B=3},
                                    new PolyScreenUnit(){L=3,T=2,R=4,B=3},
                                    new PolyScreenUnit(){L=2,T=3,R=3,B=4},    
                                    new PolyScreenUnit(){L=3,T=3,R=4,B=4},    
                                }
                    },
                    new PolyScreenDescriptor()
                    {
                        Name="PolyScreen13Camers2",
                        FrameCount = 13,
                        SquarerX = 4,
                        SquarerY = 4,
                        Units = new PolyScreenUnit[]
                                {
                                    new PolyScreenUnit(){L=0,T=0,R=1,B=1}, 
                                    new PolyScreenUnit(){L=1,T=0,R=2,B=1}, 
                                    new PolyScreenUnit(){L=2,T=0,R=3,B=1}, 
                                    new PolyScreenUnit(){L=3,T=0,R=4,B=1},
                                    new PolyScreenUnit(){L=0,T=1,R=1,B=2}, 
                                    new PolyScreenUnit(){L=1,T=1,R=2,B=2},
                                    new PolyScreenUnit(){L=2,T=1,R=3,B=2}, 
                                    new PolyScreenUnit(){L=3,T=1,R=4,B=2},
                                    new PolyScreenUnit(){L=0,T=2,R=2,B=4},
                                    new PolyScreenUnit(){L=2,T=2,R=3,B=3},
                                    new PolyScreenUnit(){L=3,T=2,R=4,B=3},
                                    new PolyScreenUnit(){L=2,T=3,R=3,B=4},    
                                    new PolyScreenUnit(){L=3,T=3,R=4,B=4},    
                                }
                    },
                    new PolyScreenDescriptor()
                    {
                        Name="PolyScreen13Camers3",
                        FrameCount = 13,
                        SquarerX = 4,
                        SquarerY = 4,
                        Units = new PolyScreenUnit[]
                                {
                                    new PolyScreenUnit(){L=0,T=0,R=1,B=1}, 
                                    new PolyScreenUnit(){L=1,T=0,R=2,B=1}, 
                                    new PolyScreenUnit(){L=2,T=0,R=3,B=1}, 
                                    new PolyScreenUnit(){L=3,T=0,R=4,B=1},
                                    new PolyScreenUnit(){L=0,T=1,R=1,B=2}, 
                                    new PolyScreenUnit(){L=1,T=1,R=2,B=2},
                                    new PolyScreenUnit(){L=2,T=1,R=3,B=2}, 
                                    new PolyScreenUnit(){L=3,T=1,R=4,B=2},
                                    new PolyScreenUnit(){L=0,T=2,R=1,B=3}, 
                                    new PolyScreenUnit(){L=1,T=2,R=2,B=3},
                                    new PolyScreenUnit(){L=0,T=3,R=1,B=4}, 
                                    new PolyScreenUnit(){L=1,T=3,R=2,B=4}, 
                                    new PolyScreenUnit(){L=2,T=2,R=4,B=4},    
                                }
                    },
                    new PolyScreenDescriptor()
                    {
                        Name="PolyScreen13Camers4",
                        FrameCount = 13,
                        SquarerX = 4,
                        SquarerY = 4,
                        Units = new PolyScreenUnit[]
                                {
                                    new PolyScreenUnit(){L=0,T=0,R=1,B=1}, 
                                    new PolyScreenUnit(){L=1,T=0,R=2,B=1},
                                    new PolyScreenUnit(){L=2,T=0,R=4,B=2},
                                    new PolyScreenUnit(){L=0,T=1,R=1,B=2}, 
                                    new PolyScreenUnit(){L=1,T=1,R=2,B=2},
                                    new PolyScreenUnit(){L=0,T=2,R=1,B=3}, 
                                    new PolyScreenUnit(){L=1,T=2,R=2,B=3},
                                    new PolyScreenUnit(){L=2,T=2,R=3,B=3}, 
                                    new PolyScreenUnit(){L=3,T=2,R=4,B=3},
                                    new PolyScreenUnit(){L=0,T=3,R=1,B=4}, 
                                    new PolyScreenUnit(){L=1,T=3,R=2,B=4}, 
                                    new PolyScreenUnit(){L=2,T=3,R=3,B=4}, 
                                    new PolyScreenUnit(){L=3,T=3,R=4,B=4},    
                                }
                    },
                    new PolyScreenDescriptor()
                    {
                        Name="PolyScreen13Camers5",
                        FrameCount = 13,
                        SquarerX = 4,
                        SquarerY = 4,
                        Units = new PolyScreenUnit[]
                                {
                                    new PolyScreenUnit(){L=0,T=0,R=1,B=1}, 
                                    new PolyScreenUnit(){L=1,T=0,R=2,B=1},
                                    new PolyScreenUnit(){L=2,T=0,R=3,B=1}, 
                                    new PolyScreenUnit(){L=3,T=0,R=4,B=1},
                                    new PolyScreenUnit(){L=0,T=1,R=1,B=2}, 
                                    new PolyScreenUnit(){L=1,T=1,R=3,B=3}, 
                                    new PolyScreenUnit(){L=3,T=1,R=4,B=2}, 
                                    new PolyScreenUnit(){L=0,T=2,R=1,B=3}, 
                                    new PolyScreenUnit(){L=3,T=2,R=4,B=3},
                                    new PolyScreenUnit(){L=0,T=3,R=1,B=4}, 
                                    new PolyScreenUnit(){L=1,T=3,R=2,B=4}, 
                                    new PolyScreenUnit(){L=2,T=3,R=3,B=4}, 
                                    new PolyScreenUnit(){L=3,T=3,R=4,B=4},    
                                }
                    },
                    new PolyScreenDescriptor()
                    {
                        Name="PolyScreen16Camers",
                        FrameCount = 16,
                        SquarerX = 4,
                        SquarerY = 4,
                        Units = new PolyScreenUnit[]
                                {
                                    new PolyScreenUnit(){L=0,T=0,R=1,B=1}, 
                                    new PolyScreenUnit(){L=1,T=0,R=2,B=1}, 
                                    new PolyScreenUnit(){L=2,T=0,R=3,B=1}, 
                                    new PolyScreenUnit(){L=3,T=0,R=4,B=1},
                                    new PolyScreenUnit(){L=0,T=1,R=1,B=2}, 
                                    new PolyScreenUnit(){L=1,T=1,R=2,B=2},
                                    new PolyScreenUnit(){L=2,T=1,R=3,B=2}, 
                                    new PolyScreenUnit(){L=3,T=1,R=4,B=2},
                                    new PolyScreenUnit(){L=0,T=2,R=1,B=3}, 
                                    new PolyScreenUnit(){L=1,T=2,R=2,B=3},
                                    new PolyScreenUnit(){L=2,T=2,R=3,B=3},
                                    new PolyScreenUnit(){L=3,T=2,R=4,B=3},
                                    new PolyScreenUnit(){L=0,T=3,R=1,B=4}, 
                                    new PolyScreenUnit(){L=1,T=3,R=2,B=4}, 
                                    new PolyScreenUnit(){L=2,T=3,R=3,B=4}, 
                                    new PolyScreenUnit(){L=3,T=3,R=4,B=4},    
                                }
                    },
                    new PolyScreenDescriptor()
                    {
                        Name="PolyScreen2Camers",
                        FrameCount = 2,
                        SquarerX = 2,
                        SquarerY = 1,
                        Units = new PolyScreenUnit[]
                                {
                                    new PolyScreenUnit(){L=0,T=0,R=1,B=1},
                                    new PolyScreenUnit(){L=1,T=0,R=2,B=1},
                                }
                    },
                    new PolyScreenDescriptor()
                    {
                        Name="PolyScreen5Camers",
                        FrameCount = 5,
                        SquarerX = 4,
                        SquarerY = 4,
                        Units = new PolyScreenUnit[]
                                {
                                    new PolyScreenUnit(){L=0,T=0,R=3,B=4}, 
                                    new PolyScreenUnit(){L=3,T=0,R=4,B=1}, 
                                    new PolyScreenUnit(){L=3,T=1,R=4,B=2}, 
                                    new PolyScreenUnit(){L=3,T=2,R=4,B=3},
                                    new PolyScreenUnit(){L=3,T=3,R=4,B=4},    
                                }
                    },
                    new PolyScreenDescriptor()
                    {
                        Name="PolyScreen6Camers1",
                        FrameCount = 6,
                        SquarerX = 3,
                        SquarerY = 2,
                        Units = new PolyScreenUnit[]
                                {
                                    new PolyScreenUnit(){L=0,T=0,R=1,B=1}, 
                                    new PolyScreenUnit(){L=1,T=0,R=2,B=1}, 
                                    new PolyScreenUnit(){L=2,T=0,R=3,B=1}, 
                                    new PolyScreenUnit(){L=0,T=1,R=1,B=2}, 
                                    new PolyScreenUnit(){L=1,T=1,R=2,B=2},
                                    new PolyScreenUnit(){L=2,T=1,R=3,B=2},
                                }
                    },
                    new PolyScreenDescriptor()
                    {
                        Name="PolyScreen6Camers2",
                        FrameCount = 6,
                        SquarerX = 3,
                        SquarerY = 3,
                        Units = new PolyScreenUnit[]
                                {
                                    new PolyScreenUnit(){L=0,T=0,R=2,B=2}, 
                                    new PolyScreenUnit(){L=2,T=0,R=3,B=1}, 
                                    new PolyScreenUnit(){L=2,T=1,R=3,B=2}, 
                                    new PolyScreenUnit(){L=0,T=2,R=1,B=3}, 
                                    new PolyScreenUnit(){L=1,T=2,R=2,B=3},
                                    new PolyScreenUnit(){L=2,T=2,R=3,B=3},
                                }
                    },
                    new PolyScreenDescriptor()
                    {
                        Name="PolyScreen8Camers1",
                        FrameCount = 8,
                        SquarerX = 4,
                        SquarerY = 4,
                        Units = new PolyScreenUnit[]
                                {
                                    new PolyScreenUnit(){L=0,T=0,R=3,B=3}, 
                                    new PolyScreenUnit(){L=3,T=0,R=4,B=1}, 
                                    new PolyScreenUnit(){L=3,T=1,R=4,B=2}, 
                                    new PolyScreenUnit(){L=3,T=2,R=4,B=3},
                                    new PolyScreenUnit(){L=0,T=3,R=1,B=4}, 
                                    new PolyScreenUnit(){L=1,T=3,R=2,B=4}, 
                                    new PolyScreenUnit(){L=2,T=3,R=3,B=4}, 
                                    new PolyScreenUnit(){L=3,T=3,R=4,B=4},    
                                }
                    },
                    new PolyScreenDescriptor()
                    {
                        Name="PolyScreen8Camers2",
                        FrameCount = 8,
                        SquarerX = 4,
                        SquarerY = 2,
                        Units = new PolyScreenUnit[]
                                {
                                    new PolyScreenUnit(){L=0,T=0,R=1,B=1}, 
                                    new PolyScreenUnit(){L=1,T=0,R=2,B=1}, 
                                    new PolyScreenUnit(){L=2,T=0,R=3,B=1}, 
                                    new PolyScreenUnit(){L=3,T=0,R=4,B=1},
                                    new PolyScreenUnit(){L=0,T=1,R=1,B=2}, 
                                    new PolyScreenUnit(){L=1,T=1,R=2,B=2},
                                    new PolyScreenUnit(){L=2,T=1,R=3,B=2}, 
                                    new PolyScreenUnit(){L=3,T=1,R=4,B=2},
                                }
                    },
                    new PolyScreenDescriptor()
                    {
                        Name="PolyScreen9Camers",
                        FrameCount = 9,
                        SquarerX = 3,
                        SquarerY = 3,
                        Units = new PolyScreenUnit[]
                                {
                                    new PolyScreenUnit(){L=0,T=0,R=1,B=1}, 
                                    new PolyScreenUnit(){L=1,T=0,R=2,B=1}, 
                                    new PolyScreenUnit(){L=2,T=0,R=3,B=1}, 
                                    new PolyScreenUnit(){L=0,T=1,R=1,B=2}, 
                                    new PolyScreenUnit(){L=1,T=1,R=2,B=2},
                                    new PolyScreenUnit(){L=2,T=1,R=3,B=2}, 
                                    new PolyScreenUnit(){L=0,T=2,R=1,B=3}, 
                                    new PolyScreenUnit(){L=1,T=2,R=2,B=3},
                                    new PolyScreenUnit(){L=2,T=2,R=3,B=3},
                                }
                    },
                    new PolyScreenDescriptor()
                    {
                        Name="PolyScreen20Camers",
                        FrameCount = 20,
                        SquarerX = 5,
                        SquarerY = 4,
                        Units = new PolyScreenUnit[]
                                {
                                    new PolyScreenUnit(){L=0,T=0,R=1,B=1}, 
                                    new PolyScreenUnit(){L=1,T=0,R=2,B=1}, 
                                    new PolyScreenUnit(){L=2,T=0,R=3,B=1}, 
                                    new PolyScreenUnit(){L=3,T=0,R=4,B=1},
                                    new PolyScreenUnit(){L=4,T=0,R=5,B=1}, 
                                    new PolyScreenUnit(){L=0,T=1,R=1,B=2}, 
                                    new PolyScreenUnit(){L=1,T=1,R=2,B=2},
                                    new PolyScreenUnit(){L=2,T=1,R=3,B=2}, 
                                    new PolyScreenUnit(){L=3,T=1,R=4,B=2},
                                    new PolyScreenUnit(){L=4,T=1,R=5,B=2},
                                    new PolyScreenUnit(){L=0,T=2,R=1,B=3}, 
                                    new PolyScreenUnit(){L=1,T=2,R=2,B=3},
                                    new PolyScreenUnit(){L=2,T=2,R=3,B=3},
                                    new PolyScreenUnit(){L=3,T=2,R=4,B=3},
                                    new PolyScreenUnit(){L=4,T=2,R=5,B=3},
                                    new PolyScreenUnit(){L=0,T=3,R=1,B=4}, 
                                    new PolyScreenUnit(){L=1,T=3,R=2,B=4}, 
                                    new PolyScreenUnit(){L=2,T=3,R=3,B=4}, 
                                    new PolyScreenUnit(){L=3,T=3,R=4,B=4},
                                    new PolyScreenUnit(){L=4,T=3,R=5,B=4},
                                }
                    },
                    new PolyScreenDescriptor()
                    {
                        Name="PolyScreen24Camers",
                        FrameCount = 24,
                        SquarerX = 6,
                        SquarerY = 4,
                        Units = new PolyScreenUnit[]
                                {
                                    new PolyScreenUnit(){L=0,T=0,R=1,B=1}, 
                                    new PolyScreenUnit(){L=1,T=0,R=2,B=1}, 
                                    new PolyScreenUnit(){L=2,T=0,R=3,B=1}, 
                                    new PolyScreenUnit(){L=3,T=0,R=4,B=1},
                                    new PolyScreenUnit(){L=4,T=0,R=5,B=1}, 
                                    new PolyScreenUnit(){L=5,T=0,R=6,B=1}, 
                                    new PolyScreenUnit(){L=0,T=1,R=1,B=2}, 
                                    new PolyScreenUnit(){L=1,T=1,R=2,B=2},
                                    new PolyScreenUnit(){L=2,T=1,R=3,B=2}, 
                                    new PolyScreenUnit(){L=3,T=1,R=4,B=2},
                                    new PolyScreenUnit(){L=4,T=1,R=5,B=2},
                                    new PolyScreenUnit(){L=5,T=1,R=6,B=2},
                                    new PolyScreenUnit(){L=0,T=2,R=1,B=3}, 
                                    new PolyScreenUnit(){L=1,T=2,R=2,B=3},
                                    new PolyScreenUnit(){L=2,T=2,R=3,B=3},
                                    new PolyScreenUnit(){L=3,T=2,R=4,B=3},
                                    new PolyScreenUnit(){L=4,T=2,R=5,B=3},
                                    new PolyScreenUnit(){L=5,T=2,R=6,B=3},
                                    new PolyScreenUnit(){L=0,T=3,R=1,B=4}, 
                                    new PolyScreenUnit(){L=1,T=3,R=2,B=4}, 
                                    new PolyScreenUnit(){L=2,T=3,R=3,B=4}, 
                                    new PolyScreenUnit(){L=3,T=3,R=4,B=4},
                                    new PolyScreenUnit(){L=4,T=3,R=5,B=4},
                                    new PolyScreenUnit(){L=5,T=3,R=6,B=4},
                                }
                    },
    };

    /// <summary>
    /// Starts empty. Its entries take combined indices right after the static table, starting at
    /// 25, and the count and lookups read whatever array is currently assigned here.
    /// </summary>
    public static PolyScreenDescriptor[] DynamicPolyScreenDescriptors = new PolyScreenDescriptor[0];

    /// <summary>
    /// Position of the 16-camera entry in the static table, counted from zero. It is the fallback
    /// for all three lookups, so it must still point at that entry if the table is reordered.
    /// </summary>
    public static int PolyScreen16CamersIndex = 15;
    #endregion

    #region xml's
    /// <summary>
    /// Wrapper that gives a descriptor array a named property, so XmlSerializer can read or write a
    /// list of layouts as one document.
    /// </summary>
    public class PolyScreenDescriptors
    {
      private PolyScreenDescriptor[] psd;

      /// <summary>
      /// Makes XmlSerializer write each array element as a PolyScreenDescriptor element and expect
      /// that element when reading.
      /// </summary>
      [XmlArrayItem(typeof(PolyScreenDescriptor))]
      public PolyScreenDescriptor[] Descriptors
      {
        get { return psd; }
        set { psd = value; }
      }
    }
    #endregion

    /// <summary>
    /// A value type, so copying a descriptor copies Name and the counts, but Units still refers to
    /// the same array. A change to a unit inside a copy is visible through the table entry it came
    /// from.
    /// </summary>
    [Serializable]
    public struct PolyScreenDescriptor
    {
      public string Name;
      /// <summary>
      /// Number of units actually used. Every consumer loops up to this value rather than to
      /// Units.Length.
      /// </summary>
      public int FrameCount;
      /// <summary>
      /// Grid width in cells. Together with SquarerY it bounds the unit coordinates; for example,
      /// PolyScreen20Camers uses a 5 by 4 grid and its R values reach 5.
      /// </summary>
      public int SquarerX;
      public int SquarerY;
      public PolyScreenUnit[] Units;
    }

    /// <summary>
    /// One rectangle of a layout, in grid cells rather than pixels. L and T are its left and top
    /// edges, and R and B are its right and bottom edges.
    /// </summary>
    [Serializable]
    public struct PolyScreenUnit
    {
      public int L;
      public int T;
      public int R;
      public int B;
    }

    #region Preparing geometry
    /// <summary>
    /// Starts unset and is set only by PrepareGeometry when InitializeGraphics reports success.
    /// GetPolyScreenTypeByNode blocks on it.
    /// </summary>
    public static ManualResetEvent Ready = new ManualResetEvent(false);
    /// <summary>
    /// Packs every layout, static then dynamic, into flat arrays for avc_dec.InitializeGraphics. It
    /// returns that call's result and sets Ready when the result is true. Both loops read the
    /// descriptors through GetPolyScreenDescriptorByIndex and must see the same arrays, because Raw
    /// is sized from the first pass and filled in the second.
    /// </summary>
    public static bool PrepareGeometry()
    {
      // The number of layouts. It sizes the per-layout arrays.
      int layoutCount = TotalPolyScreenDescriptorCount;

      // Sum of FrameCount over all layouts. Each unit takes four ints in Raw, so this fixes Raw's
      // length.
      int cTotalUnits = 0;
      // Write cursor into Raw; it advances by four per unit.
      int cUnit = 0;

      // Per-layout frame counts in combined-index order. The receiver can use them to find each
      // layout's block in Raw: a layout's first value sits at four times the sum of the counts
      // before it.
      int[] FrameCount = new int[layoutCount];
      int[] gridWidths = new int[layoutCount];
      int[] gridHeights = new int[layoutCount];

      for (int i = 0; i < layoutCount; i++)
      {
        PolyScreenDescriptor psd = GetPolyScreenDescriptorByIndex(i);
        // Example for the first two static layouts: 1 + 4 gives 5 units, so the 4-camera layout's
        // units begin at Raw offset 4.
        cTotalUnits += psd.FrameCount;
        FrameCount[i] = psd.FrameCount;
        // gridWidths and gridHeights carry each layout's grid width and height, in cells, in the
        // same order as FrameCount.
        gridWidths[i] = psd.SquarerX;
        gridHeights[i] = psd.SquarerY;
      }

      int[] Raw;
      // With only the 1-camera and 4-camera layouts, this would be 5 × 4 = 20 ints.
      Raw = new int[cTotalUnits * 4];
      for (int i = 0; i < layoutCount; i++)
      {
        PolyScreenDescriptor psd = GetPolyScreenDescriptorByIndex(i);
        for (int j = 0; j < psd.FrameCount; j++)
        {
          // Only the first FrameCount units are read. A Units array shorter than FrameCount throws
          // IndexOutOfRangeException here, before InitializeGraphics is called and before Ready
          // can be set.
          PolyScreenUnit psu = psd.Units[j];
          // Each unit is stored as L, T, R, B in that order. For the 4-camera top-right unit, the
          // four ints are 1, 0, 2, 1.
          Raw[cUnit++] = psu.L;
          Raw[cUnit++] = psu.T;
          Raw[cUnit++] = psu.R;
          Raw[cUnit++] = psu.B;
        }
      }

      // The three parallel per-layout arrays and Raw are passed with the layout count as uint. The
      // numeric arguments 2592, 1944 and 16 are passed as they stand.
      bool f = avc_dec.InitializeGraphics(2592, 1944, avc_dec.PRESENTS_PER_SECOND, 16,
                                 (uint)TotalPolyScreenDescriptorCount,
                                 FrameCount, gridWidths, gridHeights,
                                 Raw);

      // On failure Ready stays unset, so callers of GetPolyScreenTypeByNode that miss a name keep
      // waiting. A later successful call can still release them.
      if (f)
          Ready.Set();

      return f;
    }
    #endregion

    #region For dynamically activated polyscreens
    /// <summary>
    /// Copies the first FrameCount units of one descriptor into a RECT array of that length,
    /// mapping L, T, R and B to left, top, right and bottom. The values stay in grid cells. For the
    /// 2-camera layout the result is {0,0,1,1} and {1,0,2,1}.
    /// </summary>
    private static GalvoRia.Realtime.BaseTypes.Structs.RECT[] GeometryByPolyScreenDescriptor(PolyScreenDescriptor psd)
    {
      GalvoRia.Realtime.BaseTypes.Structs.RECT[] prt = new GalvoRia.Realtime.BaseTypes.Structs.RECT[psd.FrameCount];

      for (int i = 0; i < psd.FrameCount; i++)
      {
        PolyScreenUnit psu = psd.Units[i];
        prt[i].left = psu.L;
        prt[i].top = psu.T;
        prt[i].right = psu.R;
        prt[i].bottom = psu.B;
      }

      return prt;
    }
    /// <summary>
    /// Sends each dynamic layout's geometry to avc_dec.ChangePolyscreenShape under its combined
    /// index. Dynamic entry i is sent as type i plus the static length, so with 25 static layouts
    /// the first is type 25. That matches what GetPolyScreenTypeByNode returns for the same name.
    /// </summary>
    private static void UpdateDynamicPolyScreens()
    {
      for (int i = 0; i < DynamicPolyScreenDescriptors.Length; i++)
      {
        int pType = i + StaticPolyScreenDescriptors.Length;
        PolyScreenDescriptor psd = DynamicPolyScreenDescriptors[i];

        // The RECT array holds exactly FrameCount entries, and the same count is passed alongside
        // it so the two agree.
        GalvoRia.Realtime.BaseTypes.Structs.RECT[] pold = GeometryByPolyScreenDescriptor(psd);

        avc_dec.ChangePolyscreenShape((uint)pType, (uint)psd.FrameCount, 
          (uint)psd.SquarerX, (uint)psd.SquarerY, pold);
      }
    }
    #endregion
  }
}
