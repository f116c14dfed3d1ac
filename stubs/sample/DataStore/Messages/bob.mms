placeholder for an MMS
