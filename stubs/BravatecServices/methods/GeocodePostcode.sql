-- reply: object
-- The position of a postcode, from the venues (and organisations) that have it; all zeros when it is not known.
SELECT COALESCE(Latitude, 0) AS Latitude, COALESCE(Longitude, 0) AS Longitude, 0 AS Altitude
FROM (SELECT 1 AS k) LEFT JOIN (
	SELECT Latitude, Longitude FROM EventVenues WHERE replace(upper(Postcode), ' ', '') = replace(upper(@Postcode), ' ', '') AND Latitude IS NOT NULL
	UNION ALL
	SELECT Latitude, Longitude FROM Multis WHERE replace(upper(Postcode), ' ', '') = replace(upper(@Postcode), ' ', '') AND Latitude IS NOT NULL
	LIMIT 1
) ON 1 = 1;
