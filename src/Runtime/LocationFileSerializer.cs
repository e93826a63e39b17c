using System;
using System.IO;
using System.Drawing;
using System.Collections.Generic;

namespace Obnevio.BatchProcessor.Runtime
{
    /// <summary>
    /// Reads and writes location files as a flat run of 8-byte records, each holding four Int16
    /// values in the order left, top, right, bottom, with no header or count.
    /// </summary>
    public static class LocationFileSerializer
    {
        static readonly Version currentFileVersion = new Version(8, 0, 0, 0);

        /// <summary>
        /// The version of the file format for the location file write by this version of the
        /// component.
        /// </summary>
        public static Version CurrentFileVersion
        {
            get { return currentFileVersion; }
        }

        /// <summary>
        /// Each rectangle is stored as four Int16 edges, so one record is 4 * sizeof(Int16) = 8
        /// bytes.
        /// </summary>
        const int PointsInRect = 4;

        /// <summary>
        /// Byte offsets of each edge inside one 8-byte record: 0, 2, 4 and 6.
        /// </summary>
        const int LeftPointOffset = 0 * 2;
        const int TopPointOffset = 1 * 2;
        const int RightPointOffset = 2 * 2;
        const int BottomPointOffset = 3 * 2;

        /// <summary>
        /// Get a list of retangles from a location file.
        /// </summary>
        /// <param name="locationFile">The path of the file</param>
        public static List<Rectangle> ReadLocations(string locationFile)
        {
            return ReadLocations(locationFile, CurrentFileVersion);
        }

        /// <summary>
        /// Get a list of rectangles from a version of the location file. (This function exists
        /// for when the location file changes from one version to another)
        /// </summary>
        /// <param name="locationFile">The path of the location file</param>
        /// <param name="version">The version of the file</param>
        public static List<Rectangle> ReadLocations(string locationFile, Version version)
        {
            List<Rectangle> locations = new List<Rectangle>();
            // A null or empty path yields an empty list rather than an exception, but a missing
            // file still throws from FileStream.
            if (string.IsNullOrEmpty(locationFile))
            {
                return locations;
            }

            using (FileStream fileStream = new FileStream(locationFile, FileMode.Open))
            {
                var nFileLength = fileStream.Length;
                int cbToRead = PointsInRect * sizeof(Int16);
                byte[] buffer = new byte[cbToRead];
                long cTotalRead = 0;
                // The loop advances by a full record each pass, so the record count is the file
                // length divided by 8, rounded up.
                while (cTotalRead < nFileLength)
                {
                    // The return value of Read is not checked, so a short final record keeps bytes
                    // from the previous record in the buffer.
                    fileStream.Read(buffer, 0, cbToRead);
                    int left = BitConverter.ToInt16(buffer, LeftPointOffset);
                    int top = BitConverter.ToInt16(buffer, TopPointOffset);
                    int right = BitConverter.ToInt16(buffer, RightPointOffset);
                    int bottom = BitConverter.ToInt16(buffer, BottomPointOffset);

                    // Edges are stored but Rectangle takes a size, so width and height are
                    // derived: left 10 and right 50 give width 40.
                    locations.Add(new Rectangle(left, top, right - left, bottom - top));
                    cTotalRead += cbToRead;
                }
            }
            return locations;
        }

        /// <summary>
        /// Write a file with a list of rectangles.
        /// </summary>
        /// <param name="locations">the rectangles to write</param>
        /// <param name="locationFile">the path of the file to write to</param>
        public static void WriteLocations(List<Rectangle> locations, string locationFile)
        {
            // FileMode.Create truncates any existing file, so the output holds only the rectangles
            // in this call.
            using (FileStream fileStream = new FileStream(locationFile, FileMode.Create, FileAccess.Write))
            {
                foreach (Rectangle searchZone in locations)
                {
                    // Each edge is cast to Int16, so values outside -32768..32767 wrap silently,
                    // and BitConverter uses the machine's byte order.
                    byte[] bytes = BitConverter.GetBytes((Int16)searchZone.Left);
                    fileStream.Write(bytes, 0, bytes.Length);
                    bytes = BitConverter.GetBytes((Int16)searchZone.Top);
                    fileStream.Write(bytes, 0, bytes.Length);
                    bytes = BitConverter.GetBytes((Int16)searchZone.Right);
                    fileStream.Write(bytes, 0, bytes.Length);
                    bytes = BitConverter.GetBytes((Int16)searchZone.Bottom);
                    fileStream.Write(bytes, 0, bytes.Length);
                }
            }

        }
    }
}
