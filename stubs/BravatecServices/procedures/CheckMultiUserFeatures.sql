-- Every feature, with Applicable 1 when the user's organisation gives it to everyone, to the user's position or to the user.
SELECT f.FeatureName,
	EXISTS (
		SELECT 1
		FROM Feature_Access fa
		JOIN MultiUsers mu ON mu.MultiUserId = @MultiUserId
		WHERE fa.FeatureId = f.FeatureId
			AND fa.MultiId = mu.MultiId
			AND (fa.PositionId IS NULL OR fa.PositionId = mu.PositionId)
			AND (fa.MultiUserId IS NULL OR fa.MultiUserId = mu.MultiUserId)
	) AS Applicable
FROM Features f
ORDER BY f.FeatureId;
