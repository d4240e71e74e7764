-- Saves an extra field of an incident (Id 0: a new one); answers its Id.
UPDATE Incident_Extras SET Reference = @Reference, Value = @Value, AmendId = @AmendId, AmendDate = @Now
WHERE Id = @Id AND coalesce(@Id, 0) > 0;
INSERT INTO Incident_Extras (Reference, Value, CreateId, CreateDate, AmendId, AmendDate)
SELECT @Reference, @Value, @AmendId, @Now, @AmendId, @Now WHERE coalesce(@Id, 0) = 0;
SELECT CASE WHEN coalesce(@Id, 0) = 0 THEN last_insert_rowid() ELSE @Id END AS Id;
