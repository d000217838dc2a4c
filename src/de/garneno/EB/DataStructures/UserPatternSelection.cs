/*
 * Holds one pattern the user picked: its enum value, name and id, a rotation, the tiles and
 * product infos used, and the joint. Every property is set only by the two constructors, one
 * taking the enum and rotation typed, the other parsing both from text. materialCount is fixed to
 * the tile count at construction. EqualsExceptForRotation compares two selections by pattern id
 * and tile ids and needs their rotations to differ.
 */
using de.garneno.EB.Enums;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace de.garneno.EB.DataStructures
{
    public class UserPatternSelection
    {
        public PatternName pattern { get; private set; }
        public string patternName { get; private set; }
        public int patternId { get; private set; }
        public int materialCount { get; private set; }

        public float rotation { get; private set; }

        public List<TileData> tileData { get; private set; }
        public List<ProductInfo> productInfo { get; private set; }

        public JointData jointData { get; private set; }


        public UserPatternSelection(PatternName pattern,
                                string patternName,
                                int patternId,
                                float rotation,
                                List<TileData> tileData,
                                List<ProductInfo> productInfo,
                                JointData jointData)
        {
            this.pattern = pattern;
            this.patternName = patternName;
            this.patternId = patternId;
            this.rotation = rotation;
            this.tileData = tileData;
            // Taken once here; tileData keeps the caller's list, so adding to it later does not
            // change materialCount, and a null list throws here.
            this.materialCount = tileData.Count;
            this.jointData = jointData;
            this.productInfo = productInfo;
        }

        /// <summary>
        /// The pattern name is upper-cased before Enum.Parse, so the PatternName members must be
        /// upper case. The rotation text is read with a decimal point whatever the culture.
        /// </summary>
        public UserPatternSelection(string patternName,
                                int patternId,
                                string rotation,
                                List<TileData> tileData,
                                List<ProductInfo> productInfo,
                                JointData jointData)
        {
            // Enum.Parse throws ArgumentException when the upper-cased name matches no member.
            this.pattern = (PatternName)Enum.Parse(typeof(PatternName), patternName.ToUpperInvariant());
            this.patternName = patternName;
            this.patternId = patternId;
            // Throws if the rotation text is not a number.
            this.rotation = float.Parse(rotation, System.Globalization.CultureInfo.InvariantCulture);
            this.tileData = tileData;
            this.materialCount = tileData.Count;
            this.jointData = jointData;
            this.productInfo = productInfo;
        }



        public override string ToString()
        {
            string outString = "PatternData\n\n";
            outString += "PatternId:\t" + patternId + "\n";
            outString += "Pattern:\t" + pattern+ "\n";
            outString += "PatternName:\t" + patternName + "\n";
            outString += "Rotation:\t" + rotation + "°\n";
            outString += "\nTiles:\t" + tileData.Count + "\n";
            foreach (TileData tile in tileData)
            {
                outString += tile.ToString() + "\n\n";
            }
            // productInfo here and jointData below are dereferenced, so both must be set for
            // ToString to work.
            outString += "\n\nProductInfo:\t" + productInfo.Count + "\n";

            foreach (ProductInfo info in productInfo)
            {
                outString += info.ToString() + "\n\n";
            }
            outString += "\n" + jointData.ToString() + "\n";
            return outString;
        }

        /// <summary>
        /// Checks if two UserPatternSelection share the same value in everything except the rotation. It is equal
        /// if this.tileData==ups.tileData, rotation1 != rotation2 and this.patternId==ups.patternId
        /// </summary>
        /// <param name="ups"></param>
        /// <returns></returns>
        public bool EqualsExceptForRotation(UserPatternSelection ups)
        {
            if (ups == null)
            {
                return false;
            }
            // Only this selection's tile count picks the branch; a count of 0 or above 2 reaches
            // the throw below whatever ups holds.
            if (this.tileData.Count == 1)
            {

                // Tile counts are compared first, so ups.tileData[0] is read only when ups also
                // has one tile; TileData.Equals compares ids. Same pattern id and tile with
                // rotations 0 and 90 give true; equal rotations give false.
                return (this.tileData.Count == ups.tileData.Count) &&
                       (this.patternId == ups.patternId) &&
                       (this.tileData[0].Equals(ups.tileData[0])) &&
                       (this.rotation != ups.rotation);
            }
            else if(this.tileData.Count == 2)
            {

                // Tiles are compared by position, so the same two tiles in swapped order give
                // false.
                return (this.tileData.Count == ups.tileData.Count) &&
                       (this.patternId == ups.patternId) &&
                       (this.tileData[0].Equals(ups.tileData[0])) &&
                       (this.tileData[1].Equals(ups.tileData[1])) &&
                       (this.rotation != ups.rotation);
            }
                throw new System.Exception("Currently there is a limit of max. 2 different materials per pattern. And a minimum of 1");
        }
    }
}
