signature of ER_FLASH for PCM023
