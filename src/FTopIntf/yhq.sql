-- yhq.mdb, kept by CFTopManup: claimed coupons, buyer notes and sold trades.
create table tyhq (coupon_number bigint, buyer_nick varchar(50), channel varchar(50), state varchar(50),
  rtime datetime default (datetime('now', 'localtime')));
create table buyerInfo (buyer_nick varchar(50), tradeCount integer, visitCount integer, description varchar(255), remarks varchar(255));
create table trade_his (buyer_nick varchar(50), trade_date datetime, trade_id varchar(50), modify_time datetime);
