-- yhqClient.mdb, kept by TBClient: product titles and the shop's visit records.
create table goodsInfo (goodsID varchar(50), goodsTitle varchar(255));
create table visitRecord (buyer_guid varchar(50), buyer_nick varchar(50), preUrl varchar(255), buyer_city varchar(50),
  createDate datetime default (datetime('now', 'localtime')), rtime datetime, guidFlag varchar(10), buyer_ip varchar(50), preUrlTitle varchar(255));
