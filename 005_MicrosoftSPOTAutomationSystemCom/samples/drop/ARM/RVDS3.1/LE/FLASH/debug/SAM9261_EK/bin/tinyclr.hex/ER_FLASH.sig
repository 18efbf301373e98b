signature of ER_FLASH for SAM9261_EK
