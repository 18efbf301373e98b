signature of ER_DAT for iMXS_net
