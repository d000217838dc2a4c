-- Catalog database: schema and a few rows, in the tables and columns that DBCalls' SQL names.
-- Column types are written MySQL-style (int(11), mediumtext, double): DBConnection keeps a value
-- only when the declared type name contains int, text or double. Runs as it is in SQLite.
-- Ids of flooring, productinfo and shaderparameter are the product id (from 100001).
-- Asset paths are "<bundle>/<asset>" under Garneno/AssetBundles, the folder DeleteAssets clears;
-- a tile's Bundle names the Texture2DArrays "<Bundle>-albedo", "-nrm", "-spec" (TextureCount slices).

CREATE TABLE `edgenormal` (
  `ID` int(11) NOT NULL PRIMARY KEY,
  `EdgeType` mediumtext NOT NULL                -- a BevelType member name
);

CREATE TABLE `jointsize` (
  `ID` int(11) NOT NULL PRIMARY KEY,
  `MinSize` double NOT NULL,                    -- metres
  `MaxSize` double NOT NULL,
  `StepWidth` double NOT NULL
);

CREATE TABLE `joint` (
  `ID` int(11) NOT NULL PRIMARY KEY,
  `Texture` mediumtext NOT NULL,                -- Texture2D asset path
  `NormalTexture` mediumtext NOT NULL,          -- Texture2D asset path
  `UVScale` double NOT NULL,
  `NormalIntensity` double NOT NULL,
  `Gloss` double NOT NULL,
  `Metallic` double NOT NULL,
  `Name` mediumtext NOT NULL
);

CREATE TABLE `color` (
  `ID` int(11) NOT NULL PRIMARY KEY,
  `r` int(11) NOT NULL,                         -- 0..255
  `g` int(11) NOT NULL,
  `b` int(11) NOT NULL,
  `Name` mediumtext NOT NULL
);

CREATE TABLE `colorpalette` (
  `ID` int(11) NOT NULL PRIMARY KEY,
  `Name` mediumtext NOT NULL
);

CREATE TABLE `_x_colorpalette_color` (
  `Colorpalette_ID` int(11) NOT NULL,
  `Color_ID` int(11) NOT NULL
);

CREATE TABLE `_x_joint_colorpalette` (
  `Joint_ID` int(11) NOT NULL,
  `Colorpalette_ID` int(11) NOT NULL
);

CREATE TABLE `producttype` (
  `ID` int(11) NOT NULL PRIMARY KEY,
  `TypeName` mediumtext NOT NULL,               -- a PS.ProductType member name
  `JointSize_ID` int(11) NOT NULL
);

CREATE TABLE `_x_producttype_joint` (
  `ProductType_ID` int(11) NOT NULL,
  `Joint_ID` int(11) NOT NULL
);

CREATE TABLE `productinfo` (
  `ID` int(11) NOT NULL PRIMARY KEY,
  `Name` mediumtext NOT NULL,
  `Price` double NOT NULL,                      -- per square metre
  `Description` mediumtext NOT NULL,
  `PackageArea` double NOT NULL,                -- square metres
  `ManufacturProductID` mediumtext NOT NULL,
  `InternProductID` mediumtext NOT NULL,
  `Brightness` mediumtext NOT NULL,             -- a TileBrightness member name (upper case)
  `PreviewAlbedo` mediumtext NOT NULL,          -- Sprite asset path
  `SurfaceType` mediumtext NOT NULL
);

CREATE TABLE `shaderparameter` (
  `ID` int(11) NOT NULL PRIMARY KEY,
  `Bundle` mediumtext NOT NULL,
  `BevelNormal_ID` int(11) NOT NULL,
  `PhaseIntensity` double NOT NULL,
  `NormalIntensity` double NOT NULL,
  `Gloss` double NOT NULL,
  `Gloss_Map` double NOT NULL,
  `MetallicFactor` double NOT NULL,
  `TextureCount` int(11) NOT NULL,              -- slices of each texture array
  `Length` double NOT NULL,                     -- tile size in metres
  `Width` double NOT NULL,
  `Height` double NOT NULL,
  `bevelY` double NOT NULL,
  `bevelX` double NOT NULL,
  `textureLength` int(11) NOT NULL,             -- texture size in pixels
  `textureWidth` int(11) NOT NULL,
  `avgColorR` int(11) NOT NULL,                 -- 0..255
  `avgColorG` int(11) NOT NULL,
  `avgColorB` int(11) NOT NULL
);

CREATE TABLE `flooring` (
  `ID` int(11) NOT NULL PRIMARY KEY,
  `ProductType_ID` int(11) NOT NULL,
  `ProductInfo_ID` int(11) NOT NULL,
  `ShaderParameter_ID` int(11) NOT NULL
);

CREATE TABLE `collection` (
  `ID` int(11) NOT NULL PRIMARY KEY,
  `Name` mediumtext NOT NULL
);

CREATE TABLE `_x_flooring_collection` (
  `Flooring_ID` int(11) NOT NULL,
  `Collection_ID` int(11) NOT NULL
);

CREATE TABLE `pattern` (
  `ID` int(11) NOT NULL PRIMARY KEY,
  `Name` mediumtext NOT NULL,
  `ShaderName` mediumtext NOT NULL,             -- a PatternName member name
  `MaterialCount` int(11) NOT NULL,
  `PreviewAlbedo` mediumtext NOT NULL           -- Sprite asset path
);

CREATE TABLE `_x_flooring_pattern` (
  `Flooring_ID` int(11) NOT NULL,
  `Pattern_ID` int(11) NOT NULL,
  `MaterialID` int(11) NOT NULL                 -- 1 or 2: which material of the pattern
);

INSERT INTO `edgenormal` VALUES
  (1, 'NONE'),
  (2, 'V2'),
  (3, 'V4');

INSERT INTO `jointsize` VALUES
  (1, 0.001, 0.001, 0.001),
  (2, 0.002, 0.01, 0.001);

INSERT INTO `joint` VALUES
  (1, 'Garneno/AssetBundles/Textures/Joints/joint_01/joint_01_albedo', 'Garneno/AssetBundles/Textures/Joints/joint_01/joint_01_normal', 2.5, 0.35, 0.2, 0.0, 'Parkettfuge'),
  (2, 'Garneno/AssetBundles/Textures/Joints/joint_02/joint_02_albedo', 'Garneno/AssetBundles/Textures/Joints/joint_02/joint_02_normal', 4.0, 0.5, 0.1, 0.0, 'Fliesenfuge');

INSERT INTO `color` VALUES
  (1, 245, 245, 240, 'Weiss'),
  (2, 128, 128, 128, 'Grau'),
  (3, 64, 64, 64, 'Anthrazit'),
  (4, 194, 178, 128, 'Sand'),
  (5, 120, 90, 60, 'Nussbraun'),
  (6, 30, 30, 30, 'Schwarz');

INSERT INTO `colorpalette` VALUES
  (1, 'Fugenfarben'),
  (2, 'Laminatfugen');

INSERT INTO `_x_colorpalette_color` VALUES
  (1, 1), (1, 2), (1, 3), (1, 4),
  (2, 5), (2, 6);

-- The tile joint and the laminate joint have palettes of their own; parquet's joint size is fixed (no joint menu).
INSERT INTO `_x_joint_colorpalette` VALUES
  (2, 1),
  (1, 2);

INSERT INTO `producttype` VALUES
  (1, 'Parquet', 1),
  (2, 'Tile', 2),
  (3, 'Laminate', 2),
  (4, 'Vinyl', 1);

INSERT INTO `_x_producttype_joint` VALUES
  (1, 1), (2, 2), (3, 1), (4, 1);

INSERT INTO `productinfo` VALUES
  (100001, 'Eiche Natur', 59.9, 'Landhausdiele Eiche, natur geölt', 2.16, 'EN-1200-200', 'GA-100001', 'LIGHT', 'Garneno/AssetBundles/Previews/Products/100001/preview_100001', 'geölt'),
  (100002, 'Eiche Räuchereiche', 69.9, 'Landhausdiele Eiche, geräuchert und lackiert', 2.16, 'ER-1200-200', 'GA-100002', 'DARK', 'Garneno/AssetBundles/Previews/Products/100002/preview_100002', 'lackiert'),
  (100003, 'Hexagon Terrakotta', 44.5, 'Sechseckfliese aus Terrakotta', 1.0, 'HT-200', 'GA-100003', 'MEDIUM', 'Garneno/AssetBundles/Previews/Products/100003/preview_100003', 'matt'),
  (100004, 'Hexagon Kalkweiss', 39.5, 'Sechseckfliese, glasiert', 1.0, 'HW-200', 'GA-100004', 'LIGHT', 'Garneno/AssetBundles/Previews/Products/100004/preview_100004', 'glänzend'),
  (100005, 'Laminat Betongrau', 19.9, 'Laminat in Betonoptik', 2.47, 'LB-1285-192', 'GA-100005', 'MEDIUM', 'Garneno/AssetBundles/Previews/Products/100005/preview_100005', 'strukturiert');

INSERT INTO `shaderparameter` VALUES
  (100001, 'Garneno/AssetBundles/Textures/Tiles/100001/am_100001', 3, 0.6, 0.8, 0.3, 0.5, 0.0, 4, 1.2, 0.2, 0.014, 0.003, 0.003, 2048, 512, 196, 160, 118),
  (100002, 'Garneno/AssetBundles/Textures/Tiles/100002/am_100002', 2, 0.4, 0.8, 0.4, 0.6, 0.0, 4, 1.2, 0.2, 0.014, 0.001, 0.001, 2048, 512, 92, 64, 44),
  (100003, 'Garneno/AssetBundles/Textures/Tiles/100003/am_100003', 1, 0.0, 0.6, 0.1, 0.2, 0.0, 2, 0.2, 0.173, 0.012, 0.0, 0.0, 512, 512, 176, 92, 62),
  (100004, 'Garneno/AssetBundles/Textures/Tiles/100004/am_100004', 1, 0.0, 0.4, 0.7, 0.8, 0.0, 2, 0.2, 0.173, 0.012, 0.0, 0.0, 512, 512, 236, 232, 222),
  (100005, 'Garneno/AssetBundles/Textures/Tiles/100005/am_100005', 2, 0.5, 0.7, 0.2, 0.3, 0.0, 3, 1.285, 0.192, 0.008, 0.002, 0.0, 2048, 512, 150, 150, 146);

INSERT INTO `flooring` VALUES
  (100001, 1, 100001, 100001),
  (100002, 1, 100002, 100002),
  (100003, 2, 100003, 100003),
  (100004, 2, 100004, 100004),
  (100005, 3, 100005, 100005);

INSERT INTO `collection` VALUES
  (1, 'Klassik'),
  (2, 'Modern'),
  (3, 'Bestseller');

INSERT INTO `_x_flooring_collection` VALUES
  (100001, 1), (100002, 1),
  (100003, 2), (100004, 2), (100005, 2),
  (100001, 3), (100003, 3);

INSERT INTO `pattern` VALUES
  (1, 'Parallelverband', 'VERBAND_PARALLEL', 1, 'Garneno/AssetBundles/Previews/Patterns/verband_parallel/preview_verband_parallel'),
  (2, 'Halbverband', 'VERBAND_1ZU2', 1, 'Garneno/AssetBundles/Previews/Patterns/verband_1zu2/preview_verband_1zu2'),
  (3, 'Drittelverband', 'VERBAND_1ZU3', 1, 'Garneno/AssetBundles/Previews/Patterns/verband_1zu3/preview_verband_1zu3'),
  (4, 'Viertelverband', 'VERBAND_1ZU4', 1, 'Garneno/AssetBundles/Previews/Patterns/verband_1zu4/preview_verband_1zu4'),
  (5, 'Wilder Verband', 'VERBAND_WILD', 1, 'Garneno/AssetBundles/Previews/Patterns/verband_wild/preview_verband_wild'),
  (6, 'Fischgrät', 'VERBAND_FISCHGRAT', 1, 'Garneno/AssetBundles/Previews/Patterns/verband_fischgrat/preview_verband_fischgrat'),
  (7, 'Leiterverband', 'VERBAND_LEITER', 1, 'Garneno/AssetBundles/Previews/Patterns/verband_leiter/preview_verband_leiter'),
  (8, 'Querstab 1er', 'VERBAND_QUERSTAB_1ER', 1, 'Garneno/AssetBundles/Previews/Patterns/verband_querstab_1er/preview_verband_querstab_1er'),
  (9, 'Querstab 2er', 'VERBAND_QUERSTAB_2ER', 1, 'Garneno/AssetBundles/Previews/Patterns/verband_querstab_2er/preview_verband_querstab_2er'),
  (10, 'Querstab 3er', 'VERBAND_QUERSTAB_3ER', 1, 'Garneno/AssetBundles/Previews/Patterns/verband_querstab_3er/preview_verband_querstab_3er'),
  (11, 'Kiste', 'VERBAND_KISTE', 1, 'Garneno/AssetBundles/Previews/Patterns/verband_kiste/preview_verband_kiste'),
  (12, 'Kiste zwei Artikel', 'VERBAND_KISTE_2ARTIKEL', 2, 'Garneno/AssetBundles/Previews/Patterns/verband_kiste_2artikel/preview_verband_kiste_2artikel'),
  (13, 'Rollen', 'VERBAND_ROLLEN', 1, 'Garneno/AssetBundles/Previews/Patterns/verband_rollen/preview_verband_rollen'),
  (14, 'Hexagon', 'VERBAND_HEXAGON', 1, 'Garneno/AssetBundles/Previews/Patterns/verband_hexagon/preview_verband_hexagon'),
  (15, 'Hexagon zwei Artikel', 'VERBAND_HEXAGON_2ARTIKEL', 2, 'Garneno/AssetBundles/Previews/Patterns/verband_hexagon_2artikel/preview_verband_hexagon_2artikel'),
  (16, 'Hexagon zwei Artikel 02', 'VERBAND_HEXAGON_2ARTIKEL_02', 2, 'Garneno/AssetBundles/Previews/Patterns/verband_hexagon_2artikel_02/preview_verband_hexagon_2artikel_02');

-- No product is of type Vinyl. Planks (100001, 100002) take every plank pattern; the laminate (100005) a few; the hexagon
-- tiles (100003, 100004) the hexagon patterns. Two-material patterns list each product as
-- material 1 and as material 2.
INSERT INTO `_x_flooring_pattern` VALUES
  (100001, 1, 1), (100001, 2, 1), (100001, 3, 1), (100001, 4, 1), (100001, 5, 1), (100001, 6, 1),
  (100001, 7, 1), (100001, 8, 1), (100001, 9, 1), (100001, 10, 1), (100001, 11, 1), (100001, 13, 1),
  (100002, 1, 1), (100002, 2, 1), (100002, 3, 1), (100002, 4, 1), (100002, 5, 1), (100002, 6, 1),
  (100002, 7, 1), (100002, 8, 1), (100002, 9, 1), (100002, 10, 1), (100002, 11, 1), (100002, 13, 1),
  (100001, 12, 1), (100001, 12, 2), (100002, 12, 1), (100002, 12, 2),
  (100005, 1, 1), (100005, 2, 1), (100005, 5, 1),
  (100003, 14, 1), (100004, 14, 1),
  (100003, 15, 1), (100003, 15, 2), (100004, 15, 1), (100004, 15, 2),
  (100003, 16, 1), (100003, 16, 2), (100004, 16, 1), (100004, 16, 2);
