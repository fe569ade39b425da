/*
 * Keeps an integer grid the size of the MGTrunk board, with columns as the first index and rows as
 * the second. CalculateMoves stamps each element's id over the block of cells it covers, starting
 * at its current snap point, and ToString prints the grid row by row as digits.
 */
using UnityEngine;
using System.Collections.Generic;

public class MGTrunkRandomizer {
    public int[,] grid;


    public MGTrunkRandomizer()
    {
        CreateGrid(MGTrunk.Instance.width, MGTrunk.Instance.height);
    }

    /// <summary>
    /// Creates empty play grid 
    /// </summary>
    private void CreateGrid(int gridColumns, int gridRows)
    {
        // Every cell starts at 0, which marks a cell no element is stamped on.
        grid = new int[gridColumns, gridRows];

        for (int counterX = 0; counterX < gridColumns; counterX++)
        {
            for (int counterY = 0; counterY < gridRows; counterY++)
            {
                grid[counterX, counterY] = 0;
            }
        }
    }

    /// <summary>
    /// Fills the grid cells covered by each current element with that element's id
    /// </summary>
    public void CalculateMoves(MGTrunk.SnapPoint hiddenElementSP, Vector2 hiddenElementSize, List<MGTrunkElement> currentElements)
    {
        foreach (MGTrunkElement currentElement in currentElements)
        {
            Debug.Log(currentElement.name + " " + currentElement.elementWidthInCells + " " + currentElement.elementHeightInCells + " " +
                      currentElement.currentSnapPoint.column + " " + currentElement.currentSnapPoint.row);

            for (int column = 0; column < currentElement.elementWidthInCells; column++)
            {
                for (int row = 0; row < currentElement.elementHeightInCells; row++)
                {
                    // Cells are not cleared first, so ids from an earlier call remain wherever no
                    // element now covers them; a snap point plus size past the board edge throws
                    // IndexOutOfRangeException.
                    grid[currentElement.currentSnapPoint.column + column, currentElement.currentSnapPoint.row + row] = currentElement.id;
                }
            }
        }
    }

    public override string ToString()
    {
        string output = string.Empty;

        // Rows form the outer loop, so the text reads like the board, one row per line.
        for (int counterY = 0; counterY < MGTrunk.Instance.height; counterY++)
        {
            for (int counterX = 0; counterX < MGTrunk.Instance.width; counterX++)
            {
                output += grid[counterX, counterY];
            }
            output += System.Environment.NewLine;
        }

        return output;
    }
}
