-- reply: value
-- Marks a message read by a recipient (the first time only).
UPDATE Message_Assign SET HasRead = 1, Read_Date = @Now
WHERE MessageId = @MessageId AND MultiUserId = @MultiUserId AND HasRead = 0;
SELECT changes() AS Value;
