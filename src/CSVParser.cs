using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Parser that converts a string in CSV format to a 2D string
/// </summary>
public class CSVParser
{
    private const char QUOTE = '"';
    private const char DELIMETER = ',';
    private const char LINE_DELIMETER = '\n';

    public struct Cell
    {
        public int rowNumber;
        public int coloumnNumber;
        public string value;
    }

    /// <summary>
    /// Convert a string in CSV format to a cell list
    /// </summary>
    public static List<Cell> Parse(string csv)
    {
        List<Cell> cells = new List<Cell>();
        bool insideQuotes = false;
        int line = 0, cell = 0;
        string cellValue = "";
        for (int i = 0; i < csv.Length; i++)
        {
            
            // A run of n quotes adds n / 2 literal quotes inside quoting, and (n - 1) / 2 outside,
            // where the first opens it. Quoting toggles when n is odd. For example, "a""b" reads as
            // a"b and "" as empty.
            if (csv[i] == QUOTE)
            {
                int nrOfQuotes = 1;
                while (i + 1 < csv.Length && csv[i + 1] == QUOTE)
                {
                    nrOfQuotes += 1;
                    i += 1;
                    if (nrOfQuotes % 2 == (insideQuotes ? 0 : 1))
                        cellValue += "\"";
                }
                if (nrOfQuotes % 2 == 1)
                    insideQuotes = !insideQuotes;
                continue;
            }

            if (!insideQuotes && csv[i] == DELIMETER)
            {
                AddCell(line, cell, cellValue, cells);
                cell += 1;
                cellValue = "";
                continue;
            }

            // Only \n ends a row. A \r before it stays in the cell value, and NormalizeKey strips
            // it later.
            if (!insideQuotes && csv[i] == LINE_DELIMETER)
            {
                AddCell(line, cell, cellValue, cells);
                cell = 0;
                line += 1;
                cellValue = "";
                continue;
            }

           

            cellValue += csv[i];
        }


        // The last cell is always added. An empty string yields one empty cell, and a trailing
        // newline yields an extra row with one empty cell.
        AddCell(line, cell, cellValue, cells);

        return cells;
    }

    /// <summary>
    /// Convert a cell list to a 2D string
    /// </summary>
    public static string[,] CellListToMatrix(List<Cell> cells)
    {
        // Cells missing from a short row stay null in the matrix.
        int maxRow = 1 + cells.Max(c => c.rowNumber);
        int maxColoumn = 1 + cells.Max(c => c.coloumnNumber);
        string[,] adress = new string[maxRow, maxColoumn];
        foreach (var cell in cells)
        {
            adress[cell.rowNumber, cell.coloumnNumber] = cell.value;
        }
        return adress;
    }

    private static void AddCell(int row, int coloumn, string value, List<Cell> cells)
    {
        var c = new Cell
        {
            rowNumber = row,
            coloumnNumber = coloumn,
            value = value
        };
        cells.Add(c);
    }

}
