-- Attaches an uploaded document to an incident.
INSERT OR IGNORE INTO Incident_Documents (IncidentId, DocumentId) VALUES (@IncidentId, @DocumentId);
SELECT @DocumentId AS NewId;
