/*
 * Holds a fixed-size, multi-layer 2D grid of value-type blocks for procedural generation. Each
 * layer stores cells as [y, x] and starts filled with the air block. Every write stores the
 * block's At(x, y) for the target cell rather than the block as passed in. The fill helpers write
 * rectangles and lines, and they log and skip cells outside the grid instead of throwing.
 */
using System;
using UnityEngine;

public class ProcGenMap<TBlock>
    where TBlock : struct, IProcGenBlock<TBlock>
{
    public readonly int Width;
    public readonly int Height;

    private readonly Layer[] _layers;

    public class Layer
    {
        private readonly TBlock[,] _grid;

        public Layer(ProcGenMap<TBlock> parent, TBlock airBlock)
        {
            // Reads the parent's Width and Height, so the map constructor must assign them before
            // it creates any layer.
            _grid = new TBlock[parent.Height, parent.Width];
            // The initial air fill also goes through the indexer, so air cells are stored through
            // At as well.
            FillRect(0, 0, parent.Width, parent.Height, airBlock);
        }

        public TBlock this[int x, int y]
        {
            get { return _grid[y, x]; }
            // x and y are swapped to match the [row, column] layout of the array.
            set { _grid[y, x] = value.At(x, y); }
        }

        public void FillRect(int x, int y, int width, int height, TBlock block)
        {
            for (int dy = 0; dy < height; ++dy)
            {
                for (int dx = 0; dx < width; ++dx)
                {
                    // An out-of-range cell is logged and skipped, so a fill that crosses the edge
                    // writes only the cells inside. For example, a 3-wide line at x = Width - 1
                    // writes one cell and logs two warnings.
                    try
                    {
                        this[dx + x, dy + y] = block;
                    }
                    catch (IndexOutOfRangeException)
                    {
                        Debug.LogWarningFormat("OUT OF RANGE ACCESS: x = {0} y = {1}", dx + x, dy + y);
                    }
                }
            }
        }

        public void FillVLine(int x, int y, int height, TBlock block)
        {
            FillRect(x, y, 1, height, block);
        }

        public void FillHLine(int x, int y, int width, TBlock block)
        {
            FillRect(x, y, width, 1, block);
        }
    }

    /// <summary>
    /// Each layer is a separate grid of the same size, and each starts as air.
    /// </summary>
    public ProcGenMap(int width, int height, int layers, TBlock airBlock)
    {
        Width = width;
        Height = height;
        _layers = new Layer[layers];

        for (int i = 0; i < layers; ++i)
        {
            _layers[i] = new Layer(this, airBlock);
        }
    }

    public Layer this[int idx]
    {
        get { return _layers[idx]; }
    }
}
