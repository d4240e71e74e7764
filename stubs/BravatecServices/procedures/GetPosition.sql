-- A job position.
SELECT PositionId, Description
FROM Positions
WHERE PositionId = @PositionId;
