signature of ER_DAT for PCM023
