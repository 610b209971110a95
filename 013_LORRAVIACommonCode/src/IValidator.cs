namespace LORRAVIA.CommonCode;
