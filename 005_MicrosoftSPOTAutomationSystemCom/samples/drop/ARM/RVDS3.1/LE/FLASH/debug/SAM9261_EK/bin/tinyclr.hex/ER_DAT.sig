signature of ER_DAT for SAM9261_EK
