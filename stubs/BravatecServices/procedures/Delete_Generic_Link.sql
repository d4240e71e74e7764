-- reply: value
-- Removes a link (a member taken off a quiz team); how many rows went.
DELETE FROM Generic_Link WHERE Id = @Id;
SELECT changes() AS Value;
