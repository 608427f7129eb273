/*
 * Turns a list of border cells on a square grid into flat quads, one for each straight run of free
 * cell edges; each quad is returned as a BorderMesh with four vertices. GetBordersMeshes first
 * pulls out the cells whose free side is only one cell long, judged by the diagonal neighbours. It
 * records each such side as a BorderWichSizeIsOne with inner or outer ends and builds its quad. It
 * then asks GetNextBorderCell again and again for a cell with an unclaimed free side, walks left
 * and right or up and down from that cell to collect the whole run, and builds one quad from the
 * run's lowest and highest cell. The cells' FreeToBorder field marks sides already taken, and the
 * static innerCornerCellsInfosIndexes list tells which run ends are pulled in rather than
 * extended; the walkers and the mesh builders share both, so a run must be walked before its quad
 * is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// All working state is static and the instance constructor does nothing, so overlapping calls to
/// GetBordersMeshes would read and write the same two lists.
/// </summary>
public class MapBorder {

    /// <summary>
    /// Thickness of each strip in world units; at a run end, the outer vertex is also moved along
    /// the strip by this amount, inward for an inner end and outward for an outer end.
    /// </summary>
    private const float BorderWidth = 0.1f;

    /// <summary>
    /// Each cell is one world unit wide: cell (x, y) spans x to x + 1 on the X axis and y to y + 1
    /// on the Z axis, and every vertex sits at height 0.05 on Y.
    /// </summary>
    private const int CellSize = 1;

    public MapBorder() {

    }


    /// <summary>
    /// Если border - угловой, то мы определяем тот угол, который является внутренним, а не внешним
    /// </summary>
    static List<int> innerCornerCellsInfosIndexes = new List<int>();

    /// <summary>
    /// Holds the one-cell strips recorded by the Control methods during the size-one pass;
    /// GetMeshesForBordersWithSizeOfOne turns each into a quad, and Clear empties the list.
    /// </summary>
    static List<BorderWichSizeIsOne> bordersWichSizeIsOne = new List<BorderWichSizeIsOne>();

    /// <summary>
    /// Returns list of meshes for map borders. 
    /// </summary>
    public static List<BorderMesh> GetBordersMeshes(List<CellInfo> BorderCells) {
        // Declared outside the try so that, if anything throws, the quads built up to that point
        // are still returned.
        List<BorderMesh> partsOfBorder = new List<BorderMesh>();

        try {
            BorderType bt = BorderType.Unknown;
            CellInfo freeCell;
            Dictionary<int, CellInfo> partOfBorder;

            // Both resets run before any detection; Clear empties the static corner list and the
            // one-cell list, and the code below treats a cell whose FreeToBorder is null as having
            // an unclaimed side.
            CellInfo.ClearForBorder();
            Clear();

            // The one-cell pass removes its cells from the caller's BorderCells list, so this call
            // changes that list and GetNextBorderCell never offers those cells; their quads come
            // first in the result.
            GetCellsBordersWithSizeOfOne(BorderCells);
            GetMeshesForBordersWithSizeOfOne(partsOfBorder);

            // Each pass either ends the loop or sets FreeToBorder on a cell whose value was null,
            // and nothing here sets it back to null, so the loop runs at most once per cell in
            // BorderCells.
            while (true) {
                freeCell = GetNextBorderCell(BorderCells, out bt);
                if (freeCell == null) {
                    break;
                }
                
                // Walking the run claims the free sides of its cells and updates the inner-corner
                // list, which GetPartOfBorderMesh reads next, so these two calls must stay in this
                // order.
                partOfBorder = GetPartOfBorder(bt, freeCell, BorderCells);

                // GetPartOfBorder yields an empty dictionary only for a type that is not one of
                // the four sides; the start cell is already claimed, so skipping it does not stall
                // the loop.
                if (partOfBorder==null || partOfBorder.Count == 0) {
                    continue;
                }

                // Null here means the type is not one of the four sides that have a vertex layout.
                BorderMesh brdMesh = GetPartOfBorderMesh(bt,partOfBorder);
                if(brdMesh==null) {
                    continue;
                }

                partsOfBorder.Add(brdMesh);
            }
            // Emptied again so the static lists hold no cell references after the quads are
            // returned; an exception skips this step, but the next call clears them at its start.
            Clear();
            return partsOfBorder;

        } catch (Exception e) {
            // The error is logged through fxLog and the Unity console, and the caller gets the
            // quads finished so far, which may be none.
            fxLog.Error(e);
            Debug.Log(e.ToString());
            return partsOfBorder;
        }
    }

    /// <summary>
    /// Checks every cell for a free side only one cell long and passes each match to
    /// ControlBorderWichSizeIsOne, which records one or two strips for it.
    /// </summary>
    private static void GetCellsBordersWithSizeOfOne(List<CellInfo> BorderCells) {
        CellInfo ci;
        BorderType bt;

        // Going from the end lets RemoveAt(i) drop the current cell without shifting the indices
        // still to be visited.
        for (int i = BorderCells.Count - 1; i >= 0; i--) {
            ci = BorderCells[i];
            if (!IsItBorderWithSizeOfOne(ci, out bt)) {
                continue;
            }

            BorderCells.RemoveAt(i);
            // The strip records made here also claim the cell's side through FreeToBorder.
            ControlBorderWichSizeIsOne(ci, bt);
        }
    }

    /// <summary>
    /// Classifies a cell by its free (not busy) sides and by whether its diagonal neighbours are
    /// border cells; a border cell on the diagonal at the far end of a free side means the strip on
    /// that side stops after this one cell. The checks run in a fixed order and the first match
    /// wins, so the doubled cases must stay ahead of the single ones.
    /// </summary>
    private static bool IsItBorderWithSizeOfOne(CellInfo ci, out BorderType bt) {
        // Each doubled case needs two adjacent free sides, each closed by a diagonal border cell,
        // so one cell carries two one-cell strips that meet at its corner.
        bt = BorderType.Unknown;

        // Double border. Down - left part of border  
        if (ci.LeftUpCell.IsBorder && ci.RightDownCell.IsBorder &&
            !ci.LeftCell.IsBusy && !ci.DownCell.IsBusy) {
            bt = BorderType.DoubledDownLeft;
            return true;
        }

        // Double border. Right - down part of border   
        if (ci.RightUpCell.IsBorder && ci.LeftDownCell.IsBorder &&
           !ci.RightCell.IsBusy && !ci.DownCell.IsBusy) {
            bt = BorderType.DoubledRightDown;
            return true;
        }


        // Double border. Left - up part of border
        if (ci.RightUpCell.IsBorder && ci.LeftDownCell.IsBorder &&
                    !ci.LeftCell.IsBusy && !ci.UpCell.IsBusy) {
            bt = BorderType.DoubledLeftUp;
            return true;
        }

        // Double border. Up - right part of border   
        if (ci.LeftUpCell.IsBorder && ci.RightDownCell.IsBorder &&
                !ci.RightCell.IsBusy && !ci.UpCell.IsBusy) {
            bt = BorderType.DoubledUpRight;
            return true;
        }


        //--------------------------------------

        //1.Level pvi
        if (ci.LeftUpCell.IsBorder && !ci.UpCell.IsBusy && ci.RightUpCell.IsBorder) {
            // One free side with border cells on both diagonals beside it, so the strip is closed
            // at both ends. Example: LeftUp and RightUp are border cells and Up is free; this
            // gives HorizontalUp, and either Control variant then marks both ends Inner.
            bt = BorderType.HorizontalUp;
            return true;
        }

        if (ci.RightUpCell.IsBorder && !ci.RightCell.IsBusy && ci.RightDownCell.IsBorder) {
            bt = BorderType.VerticalRight;
            return true;
        }

        if (ci.LeftDownCell.IsBorder && !ci.DownCell.IsBusy && ci.RightDownCell.IsBorder) {
            bt = BorderType.HorizontalDown;
            return true;
        }

        if (ci.LeftUpCell.IsBorder && !ci.LeftCell.IsBusy && ci.LeftDownCell.IsBorder) {
            bt = BorderType.VerticalLeft;
            return true;
        }

        //------------------------
        //2.Level pvi,  where border cell's size is 1 - 1

        if (!ci.LeftCell.IsBusy && !ci.UpCell.IsBusy && ci.RightUpCell.IsBorder) {
            // A free side closed by a diagonal border cell at one end only, while the side at the
            // other end is free as well, so that end turns around the cell. Example: Left and Up
            // free, RightUp a border cell, LeftUp not. This gives HorizontalUp; if LeftCell is not
            // a border cell, the VerticalLeft variant sets the first end Outer and the second
            // Inner.
            bt = BorderType.HorizontalUp;
            return true;
        }

        if (!ci.RightCell.IsBusy && !ci.UpCell.IsBusy && ci.LeftUpCell.IsBorder) {
            bt = BorderType.HorizontalUp;
            return true;
        }

        if (!ci.LeftCell.IsBusy && !ci.DownCell.IsBusy && ci.RightDownCell.IsBorder) {
            bt = BorderType.HorizontalDown;
            return true;
        }

        if (!ci.RightCell.IsBusy && !ci.DownCell.IsBusy && ci.LeftDownCell.IsBorder) {
            bt = BorderType.HorizontalDown;
            return true;
        }

        if (!ci.RightCell.IsBusy && !ci.UpCell.IsBusy && ci.RightDownCell.IsBorder) {
            bt = BorderType.VerticalRight;
            return true;
        }

        if (!ci.LeftCell.IsBusy && !ci.UpCell.IsBusy && ci.LeftDownCell.IsBorder) {
            bt = BorderType.VerticalLeft;
            return true;
        }

        if (!ci.LeftCell.IsBusy && !ci.DownCell.IsBusy && ci.LeftUpCell.IsBorder) {
            bt = BorderType.VerticalLeft;
            return true;
        }

        if (!ci.RightCell.IsBusy && !ci.DownCell.IsBusy && ci.RightUpCell.IsBorder) {
            bt = BorderType.VerticalRight;
            return true;
        }

        // No free side ends against a diagonal border cell, so the cell stays in BorderCells for
        // the run walk.
        return false;
    }

    /// <summary>
    /// Collects the straight run through ci along its free side, keyed by x for horizontal runs and
    /// by y for vertical ones. Every cell in a horizontal run shares one y and every cell in a
    /// vertical run shares one x, so the key is unique within the run.
    /// </summary>
    private static Dictionary<int, CellInfo> GetPartOfBorder(BorderType bt, CellInfo ci, List<CellInfo> BorderCells) {

        Dictionary<int, CellInfo> res = new Dictionary<int, CellInfo>();

        //Если горизонтальный, получаем все из лева и все из права
        if (bt == BorderType.HorizontalUp || bt == BorderType.HorizontalDown) {
            // The left walk runs before the right walk; each can add or remove inner-corner marks
            // for its own end of the run.
            GetBorderCellsInfosFromLeftOf(bt, ci, res, BorderCells);
            GetBorderCellsInfosFromRightOf(bt, ci, res, BorderCells);
            // ci is added after both walks; the guard keeps Add from throwing if its key is
            // already present.
            if (!res.ContainsKey(ci.x)) {
                res.Add(ci.x, ci);
            }

            //Если вертикальный, получаем все из верха и все из низа
        } else if (bt == BorderType.VerticalLeft || bt == BorderType.VerticalRight) {
            GetBorderCellsInfosFromUpOf(bt, ci, res, BorderCells);
            GetBorderCellsInfosFromDownOf(bt, ci, res, BorderCells);
            // Same rule as the horizontal case, keyed by y so that sorting gives the bottom and
            // top cells.
            if (!res.ContainsKey(ci.y)) {
                res.Add(ci.y, ci);
            }
        }

        return res;
    }

    #region GetFromSideOf
    //Слева и справа только для горизонтальных?
    private static void GetBorderCellsInfosFromLeftOf(BorderType bt, CellInfo ci, Dictionary<int, CellInfo> res, List<CellInfo> BorderCells) {
        // Steps left from ci one cell at a time and adds each border cell whose side on the run's
        // side is still free. It stops at the grid edge, at a cell whose neighbour on that side is
        // a border cell, or at a cell that is not a border cell.
        CellInfo leftCell = ci;

        while (true) {
            leftCell = leftCell.LeftCell;
            // A null neighbour is the grid edge; the run ends there with no new corner mark.
            if (leftCell == null) {
                return;
            }
            switch (bt) {
                case BorderType.HorizontalUp:
                    // A border cell above this cell means the border turns up at this point, so
                    // the previous cell (leftCell.RightCell, the run's left end) is marked as an
                    // inner corner and leftCell is not added.
                    if (leftCell.UpCell.IsBorder) {
                        if (!innerCornerCellsInfosIndexes.Contains(leftCell.RightCell.OrderIndex)) {
                            innerCornerCellsInfosIndexes.Add(leftCell.RightCell.OrderIndex);
                        }
                        return;
                    } else {
                        // Claims the upper side before the IsBorder test so GetNextBorderCell will
                        // not start another run here; the claim is made even when the cell then
                        // turns out not to be a border cell.
                        leftCell.FreeToBorder = leftCell.UpCell;
                    }
                    break;

                case BorderType.HorizontalDown:
                    if (leftCell.DownCell.IsBorder) {
                        if (!innerCornerCellsInfosIndexes.Contains(leftCell.RightCell.OrderIndex)) {
                            innerCornerCellsInfosIndexes.Add(leftCell.RightCell.OrderIndex);
                        }
                        return;
                    } else {
                        leftCell.FreeToBorder = leftCell.DownCell;
                    }
                    break;
            }

            // The walk has passed the last border cell, so the border turns away: any inner mark
            // on the previous cell is removed, and that end is extended as an outer corner.
            if (!leftCell.IsBorder) {
                innerCornerCellsInfosIndexes.Remove(leftCell.RightCell.OrderIndex);
                return;
            }
            // Keyed by x so the sorted keys give the run's left and right ends.
            if (!res.ContainsKey(leftCell.x)) {
                res.Add(leftCell.x, leftCell);
            }

        }//while
    }

    /// <summary>
    /// Mirror of the left walk, stepping right; corner marks go on rightCell.LeftCell, the run's
    /// rightmost cell so far.
    /// </summary>
    private static void GetBorderCellsInfosFromRightOf(BorderType bt, CellInfo ci, Dictionary<int, CellInfo> res, List<CellInfo> BorderCells) {
        CellInfo rightCell = ci;

        while (true) {
            rightCell = rightCell.RightCell;
            if (rightCell == null) {
                return;
            }
            switch (bt) {
                case BorderType.HorizontalUp:
                    if (rightCell.UpCell.IsBorder) {
                        if (!innerCornerCellsInfosIndexes.Contains(rightCell.LeftCell.OrderIndex)) {
                            innerCornerCellsInfosIndexes.Add(rightCell.LeftCell.OrderIndex);
                        }
                        return;
                    } else {
                        rightCell.FreeToBorder = rightCell.UpCell;
                    }
                    break;

                case BorderType.HorizontalDown:
                    if (rightCell.DownCell.IsBorder) {
                        if (!innerCornerCellsInfosIndexes.Contains(rightCell.LeftCell.OrderIndex)) {
                            innerCornerCellsInfosIndexes.Add(rightCell.LeftCell.OrderIndex);
                        }
                        return;
                    } else {
                        rightCell.FreeToBorder = rightCell.DownCell;
                    }
                    break;
            }

            // Unmarks the rightmost cell so the quad's right end is pushed outward.
            if (!rightCell.IsBorder) {
                innerCornerCellsInfosIndexes.Remove(rightCell.LeftCell.OrderIndex);
                return;
            }
            if (!res.ContainsKey(rightCell.x)) {
                res.Add(rightCell.x, rightCell);
            }

        }//while
    }

    //Вверх и вниз только для вертикальных?
    private static void GetBorderCellsInfosFromUpOf(BorderType bt, CellInfo ci, Dictionary<int, CellInfo> res, List<CellInfo> BorderCells) {
        // Vertical counterpart of the horizontal walks: steps up from ci, keys cells by y, claims
        // the left or right side by type, and marks or unmarks the run's top cell
        // (UpCell.DownCell) as an inner corner.
        CellInfo UpCell = ci;

        while (true) {
            UpCell = UpCell.UpCell;
            if (UpCell == null) {
                return;
            }
            switch (bt) {
                case BorderType.VerticalLeft:
                    if (UpCell.LeftCell.IsBorder) {
                        if (!innerCornerCellsInfosIndexes.Contains(UpCell.DownCell.OrderIndex)) {
                            innerCornerCellsInfosIndexes.Add(UpCell.DownCell.OrderIndex);
                        }
                        return;
                    } else {
                        UpCell.FreeToBorder = UpCell.LeftCell;
                    }
                    break;

                case BorderType.VerticalRight:
                    if (UpCell.RightCell.IsBorder) {
                        if (!innerCornerCellsInfosIndexes.Contains(UpCell.DownCell.OrderIndex)) {
                            innerCornerCellsInfosIndexes.Add(UpCell.DownCell.OrderIndex);
                        }
                        return;
                    } else {
                        UpCell.FreeToBorder = UpCell.RightCell;
                    }
                    break;
            }

            // The top end turns away, so it is drawn as an outer corner.
            if (!UpCell.IsBorder) {
                innerCornerCellsInfosIndexes.Remove(UpCell.DownCell.OrderIndex);
                return;
            }
            if (!res.ContainsKey(UpCell.y)) {
                res.Add(UpCell.y, UpCell);
            }

        }//while
    }

    private static void GetBorderCellsInfosFromDownOf(BorderType bt, CellInfo ci, Dictionary<int, CellInfo> res, List<CellInfo> BorderCells) {
        // Steps down from ci; the end cell checked for a corner is DownCell.UpCell, the lowest
        // cell of the run so far.
        CellInfo DownCell = ci;

        while (true) {
            DownCell = DownCell.DownCell;
            if (DownCell == null) {
                return;
            }
            switch (bt) {
                case BorderType.VerticalLeft:
                    if (DownCell.LeftCell.IsBorder) {
                        if (!innerCornerCellsInfosIndexes.Contains(DownCell.UpCell.OrderIndex)) {
                            innerCornerCellsInfosIndexes.Add(DownCell.UpCell.OrderIndex);
                        }
                        return;
                    } else {
                        DownCell.FreeToBorder = DownCell.LeftCell;
                    }
                    break;

                case BorderType.VerticalRight:
                    if (DownCell.RightCell.IsBorder) {
                        if (!innerCornerCellsInfosIndexes.Contains(DownCell.UpCell.OrderIndex)) {
                            innerCornerCellsInfosIndexes.Add(DownCell.UpCell.OrderIndex);
                        }
                        return;
                    } else {
                        DownCell.FreeToBorder = DownCell.RightCell;
                    }
                    break;
            }

            if (!DownCell.IsBorder) {
                innerCornerCellsInfosIndexes.Remove(DownCell.UpCell.OrderIndex);
                return;
            }
            if (!res.ContainsKey(DownCell.y)) {
                res.Add(DownCell.y, DownCell);
            }

        }//while
    }
    #endregion

    /// <summary>
    /// Returns the first cell, in list order, whose FreeToBorder is still null and which has a free
    /// (not busy) side; sides are checked in the order up, down, left, right, and the chosen side
    /// is claimed. A cell is returned at most once, so this can start a run only for the first free
    /// side it finds.
    /// </summary>
    private static CellInfo GetNextBorderCell(List<CellInfo> borderCells, out BorderType bt) {
        bt = BorderType.Unknown;

        foreach (CellInfo bi in borderCells) {

            // Example: a cell with Up busy and Down free gives HorizontalDown and sets
            // FreeToBorder to DownCell.
            if (!bi.UpCell.IsBusy && bi.FreeToBorder == null) {
                bt = BorderType.HorizontalUp;
                bi.FreeToBorder = bi.UpCell;
                return bi;
            } else if (!bi.DownCell.IsBusy && bi.FreeToBorder == null) {
                bt = BorderType.HorizontalDown;
                bi.FreeToBorder = bi.DownCell;
                return bi;
            } else if (!bi.LeftCell.IsBusy && bi.FreeToBorder == null) {
                bt = BorderType.VerticalLeft;
                bi.FreeToBorder = bi.LeftCell;
                return bi;
            } else if (!bi.RightCell.IsBusy && bi.FreeToBorder == null) {
                bt = BorderType.VerticalRight;
                bi.FreeToBorder = bi.RightCell;
                return bi;
            }
        }
        return null;
    }

    /// <summary>
    /// Builds a quad for every recorded one-cell strip and skips any whose type has no vertex
    /// layout.
    /// </summary>
    private static void GetMeshesForBordersWithSizeOfOne(List<BorderMesh> meshes) {
        BorderMesh mesh;

        foreach (var brd in bordersWichSizeIsOne) {
            mesh = GetBorderWichSizeIsOne(brd);
            if(mesh==null) {
                continue;
            }
            meshes.Add(mesh);
        }
    }

    /// <summary>
    /// Builds the quad for one cell's strip: two vertices sit on the cell edge and two lie
    /// BorderWidth outside it. Each outer vertex is also moved along the edge by BorderWidth,
    /// inward for an Inner end and outward for an Outer end. size is CellSize, since the strip
    /// spans one cell.
    /// </summary>
    private static BorderMesh GetBorderWichSizeIsOne(BorderWichSizeIsOne brd) {
        BorderMesh mesh = new BorderMesh();
        mesh.type = brd.bType;
        mesh.size = CellSize;
        switch (brd.bType) {
            case BorderType.HorizontalUp:

                // Example: cell (3, 5) with the first end Outer and the second Inner gives (2.9,
                // 0.05, 6.1), (3, 0.05, 6), (3.9, 0.05, 6.1), (4, 0.05, 6); indices 0 and 2 form
                // the outer row and 1 and 3 the cell's top edge.
                if (brd.firstPointCornerType == BorderWichSizeIsOne.CornerType.Inner) {
                    mesh.vertices[0] = new Vector3(brd.cellInfo.x + BorderWidth/*right*/, 0.05f, (float)brd.cellInfo.y + CellSize + BorderWidth);
                } else {
                    mesh.vertices[0] = new Vector3(brd.cellInfo.x - BorderWidth/*left*/, 0.05f, (float)brd.cellInfo.y + CellSize + BorderWidth);
                }

                if (brd.secondPointCornerType == BorderWichSizeIsOne.CornerType.Inner) {
                    mesh.vertices[2] = new Vector3((float)brd.cellInfo.x + CellSize - BorderWidth, 0.05f, (float)brd.cellInfo.y + CellSize + BorderWidth);
                } else {
                    mesh.vertices[2] = new Vector3((float)brd.cellInfo.x + CellSize + BorderWidth, 0.05f, (float)brd.cellInfo.y + CellSize + BorderWidth);
                }

                mesh.vertices[1] = new Vector3(brd.cellInfo.x, 0.05f, (float)brd.cellInfo.y + CellSize);
                mesh.vertices[3] = new Vector3((float)brd.cellInfo.x + CellSize, 0.05f, (float)brd.cellInfo.y + CellSize);
                return mesh;

            case BorderType.HorizontalDown:
                // For the lower side the outer points are at y - BorderWidth and take indices 1
                // and 3, while the cell's bottom edge takes 0 and 2, so the even index stays on
                // the higher Z row.
                if (brd.firstPointCornerType == BorderWichSizeIsOne.CornerType.Inner) {
                    mesh.vertices[1] = new Vector3(brd.cellInfo.x + BorderWidth, 0.05f, brd.cellInfo.y - BorderWidth);
                } else {
                    mesh.vertices[1] = new Vector3(brd.cellInfo.x - BorderWidth, 0.05f, brd.cellInfo.y - BorderWidth);
                }

                if (brd.secondPointCornerType == BorderWichSizeIsOne.CornerType.Inner) {
                    mesh.vertices[3] = new Vector3((float)brd.cellInfo.x + CellSize - BorderWidth, 0.05f, brd.cellInfo.y - BorderWidth);
                } else {
                    mesh.vertices[3] = new Vector3((float)brd.cellInfo.x + CellSize + BorderWidth, 0.05f, brd.cellInfo.y - BorderWidth);
                }

                mesh.vertices[0] = new Vector3(brd.cellInfo.x, 0.05f, brd.cellInfo.y);
                mesh.vertices[2] = new Vector3((float)brd.cellInfo.x + CellSize, 0.05f, brd.cellInfo.y);
                return mesh;

            // For vertical strips the first end is the bottom and the second end is the top; an
            // Inner end moves its outer vertex along Z toward the cell by BorderWidth.
            case BorderType.VerticalLeft:

                if (brd.secondPointCornerType == BorderWichSizeIsOne.CornerType.Inner) {
                    mesh.vertices[0] = new Vector3(brd.cellInfo.x - BorderWidth, 0.05f, (float)brd.cellInfo.y + CellSize - BorderWidth);
                } else {
                    mesh.vertices[0] = new Vector3(brd.cellInfo.x - BorderWidth, 0.05f, (float)brd.cellInfo.y + CellSize + BorderWidth);
                }

                if (brd.firstPointCornerType == BorderWichSizeIsOne.CornerType.Inner) {
                    mesh.vertices[1] = new Vector3(brd.cellInfo.x - BorderWidth, 0.05f, brd.cellInfo.y + BorderWidth);
                } else {
                    mesh.vertices[1] = new Vector3(brd.cellInfo.x - BorderWidth, 0.05f, brd.cellInfo.y - BorderWidth);
                }

                mesh.vertices[2] = new Vector3(brd.cellInfo.x, 0.05f, (float)brd.cellInfo.y + CellSize);
                mesh.vertices[3] = new Vector3(brd.cellInfo.x, 0.05f, brd.cellInfo.y);
                return mesh;

            // The cell's right edge takes indices 0 and 1 and the outer row at x + CellSize +
            // BorderWidth takes 2 and 3, keeping the lower X pair first.
            case BorderType.VerticalRight:

                if (brd.secondPointCornerType == BorderWichSizeIsOne.CornerType.Inner) {
                    mesh.vertices[2] = new Vector3((float)brd.cellInfo.x + CellSize + BorderWidth, 0.05f, (float)brd.cellInfo.y + CellSize - BorderWidth);
                } else {
                    mesh.vertices[2] = new Vector3((float)brd.cellInfo.x + CellSize + BorderWidth, 0.05f, (float)brd.cellInfo.y + CellSize + BorderWidth);
                }

                if (brd.firstPointCornerType == BorderWichSizeIsOne.CornerType.Inner) {
                    mesh.vertices[3] = new Vector3((float)brd.cellInfo.x + CellSize + BorderWidth, 0.05f, brd.cellInfo.y + BorderWidth);
                } else {
                    mesh.vertices[3] = new Vector3((float)brd.cellInfo.x + CellSize + BorderWidth, 0.05f, brd.cellInfo.y - BorderWidth);
                }

                mesh.vertices[0] = new Vector3((float)brd.cellInfo.x + CellSize, 0.05f, (float)brd.cellInfo.y + CellSize);
                mesh.vertices[1] = new Vector3((float)brd.cellInfo.x + CellSize, 0.05f, brd.cellInfo.y);
                return mesh;
        }

        return null;
    }

    /// <summary>
    /// Builds the quad for a multi-cell run. The lowest and highest keys give the end cells, and
    /// the edge vertices come from those cells' outer edges. Each outer vertex is pulled in or
    /// pushed out by BorderWidth depending on whether its end cell's OrderIndex is in the
    /// inner-corner list. That list holds only OrderIndex values, so a mark left by any earlier
    /// walk also applies here.
    /// </summary>
    private static BorderMesh GetPartOfBorderMesh(BorderType bt, Dictionary<int, CellInfo> partOfBorder) {
       
        if (partOfBorder.Count == 0) {
            return null;
        }

        // Dictionary key order is not defined, so the keys are sorted to find the first and last
        // cells of the run.
        List<int> ciIndexes = partOfBorder.Keys.ToList();
        ciIndexes.Sort();
        
        CellInfo ciStart = partOfBorder[ciIndexes[0]];
        CellInfo ciEnd = partOfBorder[ciIndexes[ciIndexes.Count - 1]];


        BorderMesh partOfBorderMesh = new BorderMesh();
        partOfBorderMesh.type = bt;
        // size is the number of cells in the run.
        partOfBorderMesh.size = partOfBorder.Count;

        switch (bt) {
            case BorderType.HorizontalUp:
                // Example: an upper run over x = 2..5 at y = 7 whose right end cell is marked
                // inner gives (1.9, 0.05, 8.1), (2, 0.05, 8), (5.9, 0.05, 8.1), (6, 0.05, 8).
                if (innerCornerCellsInfosIndexes.Contains(ciStart.OrderIndex)) {
                    partOfBorderMesh.vertices[0] = new Vector3(ciStart.x + BorderWidth/*right*/, 0.05f, (float)ciStart.y + CellSize + BorderWidth);
                } else {
                    partOfBorderMesh.vertices[0] = new Vector3(ciStart.x - BorderWidth/*left*/, 0.05f, (float)ciStart.y + CellSize + BorderWidth);
                }

                if (innerCornerCellsInfosIndexes.Contains(ciEnd.OrderIndex)) {
                    partOfBorderMesh.vertices[2] = new Vector3((float)ciEnd.x + CellSize - BorderWidth, 0.05f, (float)ciEnd.y + CellSize + BorderWidth);
                } else {
                    partOfBorderMesh.vertices[2] = new Vector3((float)ciEnd.x + CellSize + BorderWidth, 0.05f, (float)ciEnd.y + CellSize + BorderWidth);
                }

                partOfBorderMesh.vertices[1] = new Vector3(ciStart.x, 0.05f, (float)ciStart.y + CellSize);
                partOfBorderMesh.vertices[3] = new Vector3((float)ciEnd.x + CellSize, 0.05f, (float)ciEnd.y + CellSize);
                
                return partOfBorderMesh;

            case BorderType.HorizontalDown:
                if (innerCornerCellsInfosIndexes.Contains(ciStart.OrderIndex)) {
                    partOfBorderMesh.vertices[1] = new Vector3(ciStart.x + BorderWidth, 0.05f, ciStart.y - BorderWidth);
                } else {
                    partOfBorderMesh.vertices[1] = new Vector3(ciStart.x - BorderWidth, 0.05f, ciStart.y - BorderWidth);
                }

                if (innerCornerCellsInfosIndexes.Contains(ciEnd.OrderIndex)) {
                    partOfBorderMesh.vertices[3] = new Vector3((float)ciEnd.x + CellSize - BorderWidth, 0.05f, ciEnd.y - BorderWidth);
                } else {
                    partOfBorderMesh.vertices[3] = new Vector3((float)ciEnd.x + CellSize + BorderWidth, 0.05f, ciEnd.y - BorderWidth);
                }

                partOfBorderMesh.vertices[0] = new Vector3(ciStart.x, 0.05f, ciStart.y);
                partOfBorderMesh.vertices[2] = new Vector3((float)ciEnd.x + CellSize, 0.05f, ciEnd.y);

                return partOfBorderMesh;

            case BorderType.VerticalLeft:

                // For vertical runs ciStart is the bottom cell and ciEnd the top cell, so indices
                // 0 and 2 come from ciEnd and 1 and 3 from ciStart.
                if (innerCornerCellsInfosIndexes.Contains(ciEnd.OrderIndex)) {
                    partOfBorderMesh.vertices[0] = new Vector3(ciEnd.x - BorderWidth, 0.05f, (float)ciEnd.y + CellSize - BorderWidth);
                } else {
                    partOfBorderMesh.vertices[0] = new Vector3(ciEnd.x - BorderWidth, 0.05f, (float)ciEnd.y + CellSize + BorderWidth);
                }

                if (innerCornerCellsInfosIndexes.Contains(ciStart.OrderIndex)) {
                    partOfBorderMesh.vertices[1] = new Vector3(ciStart.x - BorderWidth, 0.05f, ciStart.y + BorderWidth);
                } else {
                    partOfBorderMesh.vertices[1] = new Vector3(ciStart.x - BorderWidth, 0.05f, ciStart.y - BorderWidth);
                }

                partOfBorderMesh.vertices[2] = new Vector3(ciEnd.x, 0.05f, (float)ciEnd.y + CellSize);
                partOfBorderMesh.vertices[3] = new Vector3(ciStart.x, 0.05f, ciStart.y);

                return partOfBorderMesh;

            case BorderType.VerticalRight:
               
                if (innerCornerCellsInfosIndexes.Contains(ciEnd.OrderIndex)) {
                    partOfBorderMesh.vertices[2] = new Vector3((float)ciEnd.x + CellSize + BorderWidth, 0.05f, (float)ciEnd.y + CellSize - BorderWidth);
                } else {
                    partOfBorderMesh.vertices[2] = new Vector3((float)ciEnd.x + CellSize + BorderWidth, 0.05f, (float)ciEnd.y + CellSize + BorderWidth);
                }

                if (innerCornerCellsInfosIndexes.Contains(ciStart.OrderIndex)) {
                    partOfBorderMesh.vertices[3] = new Vector3((float)ciStart.x + CellSize + BorderWidth, 0.05f, ciStart.y + BorderWidth);
                } else {
                    partOfBorderMesh.vertices[3] = new Vector3((float)ciStart.x + CellSize + BorderWidth, 0.05f, ciStart.y - BorderWidth);
                }

                partOfBorderMesh.vertices[0] = new Vector3((float)ciEnd.x + CellSize, 0.05f, (float)ciEnd.y + CellSize);
                partOfBorderMesh.vertices[1] = new Vector3((float)ciStart.x + CellSize, 0.05f, ciStart.y);

                return partOfBorderMesh;
        }

        return null;
    }

    /// <summary>
    /// Routes a one-cell strip to the Control method for its side: Up and Down record an upper or
    /// lower strip, Left and Right a left or right strip, and borderType picks which end is fixed
    /// as Inner. Each Control method returns null and records nothing when the diagonal that should
    /// close the strip is not a border cell.
    /// </summary>
    private static BorderWichSizeIsOne IsItBorderWichSizeIsOne(CellInfo ci, BorderType borderType, MoveDirection moveDirection) {

        switch (moveDirection) {
            case MoveDirection.Up:
                if (borderType == BorderType.VerticalLeft) {
                    return ControlHorizontalUpBorderWichSizeIsOne_VerticalLeftBrdType_UpMoveDir(ci);
                } else {
                    return ControlHorizontalUpBorderWichSizeIsOne_VerticalRightBrdType_UpMoveDir(ci);
                }

            case MoveDirection.Down:
                if (borderType == BorderType.VerticalLeft) {
                    return ControlHorizontalDwonBorderWichSizeIsOne_VerticalLeftBrdType_DownMoveDir(ci);
                } else {
                    return ControlHorizontalDwonBorderWichSizeIsOne_VerticalRightBrdType_DownMoveDir(ci);
                }

            case MoveDirection.Left:
                if (borderType == BorderType.HorizontalUp) {
                    return ControlVerticalLeftBorderWichSizeIsOne_HorizontalUpBrdType_LeftMoveDir(ci);
                } else {
                    return ControlVerticalLeftBorderWichSizeIsOne_HorizontalDownBrdType_LeftMoveDir(ci);
                }

            case MoveDirection.Right:
                if (borderType == BorderType.HorizontalUp) {
                    return ControlVerticalRightBorderWichSizeIsOne_HorizontalUpBrdType_RightMoveDir(ci);
                } else {
                    return ControlVerticalRightBorderWichSizeIsOne_HorizontalDownBrdType_RightMoveDir(ci);
                }
        }

        return null;
    }

    /// <summary>
    /// Chosen by the callers when ci.LeftCell is not a border cell. It needs RightUp to be a border
    /// cell, fixes the right end as Inner, and makes the left end Inner only if LeftUp is also a
    /// border cell; it claims the upper side and appends the record.
    /// </summary>
    private static BorderWichSizeIsOne ControlHorizontalUpBorderWichSizeIsOne_VerticalLeftBrdType_UpMoveDir(CellInfo ci) {

        if (!ci.RightUpCell.IsBorder) {
            return null;
        }

        BorderWichSizeIsOne brd = new BorderWichSizeIsOne();
        brd.cellInfo = ci;
        ci.FreeToBorder = ci.UpCell;
        brd.bType = BorderType.HorizontalUp;

        // cell on upper corner
        if (ci.LeftUpCell.IsBorder) {
            brd.firstPointCornerType = BorderWichSizeIsOne.CornerType.Inner;
        } else {
            brd.firstPointCornerType = BorderWichSizeIsOne.CornerType.Outer;
        }

        brd.secondPointCornerType = BorderWichSizeIsOne.CornerType.Inner;

        bordersWichSizeIsOne.Add(brd);

        return brd;
    }

    /// <summary>
    /// Chosen when the left neighbour is a border cell: LeftUp must be a border cell, the left end
    /// is Inner, and the right end is Inner only if RightUp is a border cell.
    /// </summary>
    private static BorderWichSizeIsOne ControlHorizontalUpBorderWichSizeIsOne_VerticalRightBrdType_UpMoveDir(CellInfo ci) {

        if (!ci.LeftUpCell.IsBorder) {
            return null;
        }

        BorderWichSizeIsOne brd = new BorderWichSizeIsOne();
        brd.cellInfo = ci;
        ci.FreeToBorder = ci.UpCell;
        brd.bType = BorderType.HorizontalUp;

        brd.firstPointCornerType = BorderWichSizeIsOne.CornerType.Inner;

        // cell on upper corner
        if (ci.RightUpCell.IsBorder) {
            brd.secondPointCornerType = BorderWichSizeIsOne.CornerType.Inner;
        } else {
            brd.secondPointCornerType = BorderWichSizeIsOne.CornerType.Outer;
        }

        bordersWichSizeIsOne.Add(brd);

        return brd;
    }

    /// <summary>
    /// Lower-side counterpart of the VerticalLeft upper case: it needs RightDown, fixes the right
    /// end as Inner and takes the left end from LeftDown.
    /// </summary>
    private static BorderWichSizeIsOne ControlHorizontalDwonBorderWichSizeIsOne_VerticalLeftBrdType_DownMoveDir(CellInfo ci) {

        if (!ci.RightDownCell.IsBorder) {
            return null;
        }

        BorderWichSizeIsOne brd = new BorderWichSizeIsOne();
        brd.cellInfo = ci;
        ci.FreeToBorder = ci.DownCell;
        brd.bType = BorderType.HorizontalDown;

        if (ci.LeftDownCell.IsBorder) {
            brd.firstPointCornerType = BorderWichSizeIsOne.CornerType.Inner;
        } else {
            brd.firstPointCornerType = BorderWichSizeIsOne.CornerType.Outer;
        }

        brd.secondPointCornerType = BorderWichSizeIsOne.CornerType.Inner;

        bordersWichSizeIsOne.Add(brd);

        return brd;
    }

    /// <summary>
    /// Needs LeftDown; the left end is Inner and the right end is Inner only if RightDown is a
    /// border cell.
    /// </summary>
    private static BorderWichSizeIsOne ControlHorizontalDwonBorderWichSizeIsOne_VerticalRightBrdType_DownMoveDir(CellInfo ci) {

        if (!ci.LeftDownCell.IsBorder) {
            return null;
        }

        BorderWichSizeIsOne brd = new BorderWichSizeIsOne();
        brd.cellInfo = ci;
        ci.FreeToBorder = ci.DownCell;
        brd.bType = BorderType.HorizontalDown;

        brd.firstPointCornerType = BorderWichSizeIsOne.CornerType.Inner;

        if (ci.RightDownCell.IsBorder) {
            brd.secondPointCornerType = BorderWichSizeIsOne.CornerType.Inner;
        } else {
            brd.secondPointCornerType = BorderWichSizeIsOne.CornerType.Outer;
        }

        bordersWichSizeIsOne.Add(brd);

        return brd;
    }

    /// <summary>
    /// Chosen when ci.UpCell is not a border cell: LeftDown must be a border cell, the bottom
    /// (first) end is Inner, and the top (second) end is Inner only if LeftUp is a border cell.
    /// </summary>
    private static BorderWichSizeIsOne ControlVerticalLeftBorderWichSizeIsOne_HorizontalUpBrdType_LeftMoveDir(CellInfo ci) {

        if (!ci.LeftDownCell.IsBorder) {
            return null;
        }

        BorderWichSizeIsOne brd = new BorderWichSizeIsOne();
        brd.cellInfo = ci;
        ci.FreeToBorder = ci.LeftCell;
        brd.bType = BorderType.VerticalLeft;

        brd.firstPointCornerType = BorderWichSizeIsOne.CornerType.Inner;

        // cell on upper corner
        if (ci.LeftUpCell.IsBorder) {
            brd.secondPointCornerType = BorderWichSizeIsOne.CornerType.Inner;
        } else {
            brd.secondPointCornerType = BorderWichSizeIsOne.CornerType.Outer;
        }

        bordersWichSizeIsOne.Add(brd);

        return brd;
    }

    /// <summary>
    /// Chosen when the upper neighbour is a border cell: LeftUp must be a border cell, the top end
    /// is Inner, and the bottom end follows LeftDown.
    /// </summary>
    private static BorderWichSizeIsOne ControlVerticalLeftBorderWichSizeIsOne_HorizontalDownBrdType_LeftMoveDir(CellInfo ci) {

        if (!ci.LeftUpCell.IsBorder) {
            return null;
        }

        BorderWichSizeIsOne brd = new BorderWichSizeIsOne();
        brd.cellInfo = ci;
        ci.FreeToBorder = ci.LeftCell;
        brd.bType = BorderType.VerticalLeft;

        brd.secondPointCornerType = BorderWichSizeIsOne.CornerType.Inner;

        if (ci.LeftDownCell.IsBorder) {
            brd.firstPointCornerType = BorderWichSizeIsOne.CornerType.Inner;
        } else {
            brd.firstPointCornerType = BorderWichSizeIsOne.CornerType.Outer;
        }

        bordersWichSizeIsOne.Add(brd);

        return brd;
    }

    /// <summary>
    /// Right-side strip when the upper neighbour is not a border cell: it needs RightDown, the
    /// bottom end is Inner, and the top end follows RightUp.
    /// </summary>
    private static BorderWichSizeIsOne ControlVerticalRightBorderWichSizeIsOne_HorizontalUpBrdType_RightMoveDir(CellInfo ci) {
        if (!ci.RightDownCell.IsBorder) {
            return null;
        }

        BorderWichSizeIsOne brd = new BorderWichSizeIsOne();
        brd.cellInfo = ci;
        ci.FreeToBorder = ci.RightCell;
        brd.bType = BorderType.VerticalRight;
        
        brd.firstPointCornerType = BorderWichSizeIsOne.CornerType.Inner;

        // cell on upper corner
        if (ci.RightUpCell.IsBorder) {
            brd.secondPointCornerType = BorderWichSizeIsOne.CornerType.Inner;
        } else {
            brd.secondPointCornerType = BorderWichSizeIsOne.CornerType.Outer;
        }

        bordersWichSizeIsOne.Add(brd);

        return brd;
    }

    /// <summary>
    /// Needs RightUp; the top end is Inner and the bottom end is Inner only if RightDown is a
    /// border cell.
    /// </summary>
    private static BorderWichSizeIsOne ControlVerticalRightBorderWichSizeIsOne_HorizontalDownBrdType_RightMoveDir(CellInfo ci) {
        if (!ci.RightUpCell.IsBorder) {
            return null;
        }

        BorderWichSizeIsOne brd = new BorderWichSizeIsOne();
        brd.cellInfo = ci;
        ci.FreeToBorder = ci.RightCell;
        brd.bType = BorderType.VerticalRight;


        brd.secondPointCornerType = BorderWichSizeIsOne.CornerType.Inner;

        if (ci.RightDownCell.IsBorder) {
            brd.firstPointCornerType = BorderWichSizeIsOne.CornerType.Inner;
        } else {
            brd.firstPointCornerType = BorderWichSizeIsOne.CornerType.Outer;
        }

        bordersWichSizeIsOne.Add(brd);

        return brd;
    }

    /// <summary>
    /// Record of one one-cell strip: the cell, the side it lies on, and whether each end is pulled
    /// in (Inner) or pushed out (Outer); first is the left or bottom end, second is the right or
    /// top end.
    /// </summary>
    class BorderWichSizeIsOne {
        public CellInfo cellInfo;
        public CornerType firstPointCornerType = CornerType.Outer;
        public CornerType secondPointCornerType = CornerType.Outer;
        public BorderType bType = BorderType.Unknown;

        public enum CornerType {
            Inner,
            Outer
        }
    }

    /// <summary>
    /// Turns a classification from IsItBorderWithSizeOfOne into one or two strip records. For a
    /// single side, the neighbour at one end of that side (Left for horizontal sides, Up for
    /// vertical ones) picks the Control variant; for a doubled type, the two adjacent sides are
    /// recorded one after the other.
    /// </summary>
    private static bool ControlBorderWichSizeIsOne(CellInfo ci, BorderType borderType) {
        int rez = 0;

        switch (borderType) {
            case BorderType.HorizontalUp:

                // Example: for HorizontalUp with a border cell on the left, the VerticalRight
                // variant runs; it needs LeftUp to be a border cell and keeps the left end Inner.
                if (ci.LeftCell.IsBorder) {
                    IsItBorderWichSizeIsOne(ci, BorderType.VerticalRight, MoveDirection.Up);
                } else {
                    IsItBorderWichSizeIsOne(ci, BorderType.VerticalLeft, MoveDirection.Up);
                }

                return true;

            case BorderType.HorizontalDown:

                if (ci.LeftCell.IsBorder) {
                    IsItBorderWichSizeIsOne(ci, BorderType.VerticalRight, MoveDirection.Down);
                } else {
                    IsItBorderWichSizeIsOne(ci, BorderType.VerticalLeft, MoveDirection.Down);
                }

                return true;

            case BorderType.VerticalLeft:

                if (ci.UpCell.IsBorder) {
                    IsItBorderWichSizeIsOne(ci, BorderType.HorizontalDown, MoveDirection.Left);
                } else {
                    IsItBorderWichSizeIsOne(ci, BorderType.HorizontalUp, MoveDirection.Left);
                }

                return true;

            case BorderType.VerticalRight:

                if (ci.UpCell.IsBorder) {
                    IsItBorderWichSizeIsOne(ci, BorderType.HorizontalDown, MoveDirection.Right);
                } else {
                    IsItBorderWichSizeIsOne(ci, BorderType.HorizontalUp, MoveDirection.Right);
                }

                return true;

            // Records the upper strip first and then the right strip, each chosen by the same
            // neighbour rule as the single cases.
            case BorderType.DoubledUpRight:

                if (ci.LeftCell.IsBorder) {
                    IsItBorderWichSizeIsOne(ci, BorderType.VerticalRight, MoveDirection.Up);
                    rez++;
                } else {
                    IsItBorderWichSizeIsOne(ci, BorderType.VerticalLeft, MoveDirection.Up);
                    rez++;
                }

                if (ci.UpCell.IsBorder) {
                    IsItBorderWichSizeIsOne(ci, BorderType.HorizontalDown, MoveDirection.Right);
                    rez++;
                } else {
                    IsItBorderWichSizeIsOne(ci, BorderType.HorizontalUp, MoveDirection.Right);
                    rez++;
                }

                return rez == 2;

            case BorderType.DoubledLeftUp:
                if (ci.UpCell.IsBorder) {
                    IsItBorderWichSizeIsOne(ci, BorderType.HorizontalDown, MoveDirection.Left);
                    rez++;
                } else {
                    IsItBorderWichSizeIsOne(ci, BorderType.HorizontalUp, MoveDirection.Left);
                    rez++;
                }

                if (ci.LeftCell.IsBorder) {
                    IsItBorderWichSizeIsOne(ci, BorderType.VerticalRight, MoveDirection.Up);
                    rez++;
                } else {
                    IsItBorderWichSizeIsOne(ci, BorderType.VerticalLeft, MoveDirection.Up);
                    rez++;
                }

                return rez == 2;

            case BorderType.DoubledRightDown:
                if (ci.UpCell.IsBorder) {
                    IsItBorderWichSizeIsOne(ci, BorderType.HorizontalDown, MoveDirection.Right);
                    rez++;
                } else {
                    IsItBorderWichSizeIsOne(ci, BorderType.HorizontalUp, MoveDirection.Right);
                    rez++;
                }

                if (ci.LeftCell.IsBorder) {
                    IsItBorderWichSizeIsOne(ci, BorderType.VerticalRight, MoveDirection.Down);
                    rez++;
                } else {
                    IsItBorderWichSizeIsOne(ci, BorderType.VerticalLeft, MoveDirection.Down);
                    rez++;
                }

                return rez == 2;

            case BorderType.DoubledDownLeft:
                if (ci.UpCell.IsBorder) {
                    IsItBorderWichSizeIsOne(ci, BorderType.HorizontalDown, MoveDirection.Left);
                    rez++;
                } else {
                    IsItBorderWichSizeIsOne(ci, BorderType.HorizontalUp, MoveDirection.Left);
                    rez++;
                }

                if (ci.LeftCell.IsBorder) {
                    IsItBorderWichSizeIsOne(ci, BorderType.VerticalRight, MoveDirection.Down);
                    rez++;
                } else {
                    IsItBorderWichSizeIsOne(ci, BorderType.VerticalLeft, MoveDirection.Down);
                    rez++;
                }

                return rez == 2;

        }

        return false;
    }

    /// <summary>
    /// Empties both static lists; the cells' FreeToBorder values are left as they are.
    /// </summary>
    private static void Clear() {
        innerCornerCellsInfosIndexes.Clear();
        bordersWichSizeIsOne.Clear();
    }

    /// <summary>
    /// Quad for one border strip. For every side type, indices 0 and 1 lie at the lower X end and 2
    /// and 3 at the higher X end, with the even index on the higher Z row. size is the run length
    /// in cells, and MeshIndex keeps its default of -1 in this class.
    /// </summary>
    public class BorderMesh {
        public Vector3[] vertices = new Vector3[4];

        public int MeshIndex = -1;
        public BorderType type = BorderType.Unknown;
        public int size = -1;
    }

    /// <summary>
    /// The first four values name the side of the cells a strip lies on. Within this class the
    /// Doubled values appear only while one-cell strips are classified, and Unknown is the value
    /// before a type is chosen.
    /// </summary>
    public enum BorderType {
        HorizontalUp,
        HorizontalDown,
        VerticalLeft,
        VerticalRight,
        DoubledLeftUp,
        DoubledUpRight,
        DoubledRightDown,
        DoubledDownLeft,
        Unknown
    };

    /// <summary>
    /// Picks which side a one-cell strip lies on when IsItBorderWichSizeIsOne routes to a Control
    /// method.
    /// </summary>
    private enum MoveDirection {
        Up,
        Down,
        Left,
        Right
    }
}
