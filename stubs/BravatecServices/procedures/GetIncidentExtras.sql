-- The extra fields saved with an incident.
SELECT Id, IncidentId, Reference, Value, CreateId, CreateDate, AmendId, AmendDate
FROM Incident_Extras
WHERE IncidentId = @IncidentId
ORDER BY Id;
