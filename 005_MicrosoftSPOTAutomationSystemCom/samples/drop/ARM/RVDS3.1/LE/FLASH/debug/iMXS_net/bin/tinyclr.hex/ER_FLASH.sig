signature of ER_FLASH for iMXS_net
