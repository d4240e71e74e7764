-- The positions an organisation's (active, when Active is 1) users hold.
SELECT DISTINCT p.PositionId, p.Description
FROM Positions p
JOIN MultiUsers mu ON mu.PositionId = p.PositionId AND mu.MultiId = @MultiId
WHERE coalesce(@Active, 0) = 0 OR mu.Active = 1
ORDER BY p.Description;
