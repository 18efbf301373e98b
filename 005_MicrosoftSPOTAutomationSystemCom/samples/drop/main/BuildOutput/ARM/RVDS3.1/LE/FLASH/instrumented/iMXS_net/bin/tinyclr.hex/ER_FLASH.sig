signature of the instrumented ER_FLASH
